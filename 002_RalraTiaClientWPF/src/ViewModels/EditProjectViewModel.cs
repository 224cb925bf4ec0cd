/*
 * Wraps a single Project in a bindable ItemToEdit property for a project-editing view, and raises
 * change notification only when a different instance is assigned.
 */
using RalraTia.Client.WPF.Models;

namespace RalraTia.Client.WPF.ViewModels
{
   public class EditProjectViewModel :ViewModelBase
    {
        #region "   Properties  "
        private Project _ItemToEdit;
        public Project ItemToEdit
        {
            get
            {
                return _ItemToEdit;
            }
            set
            {
                if (value != _ItemToEdit)
                {
                    _ItemToEdit = value;
                    this.OnPropertyChanged(b => b.ItemToEdit);
                }
            }
        }
        #endregion "   Properties  "
    }
}
