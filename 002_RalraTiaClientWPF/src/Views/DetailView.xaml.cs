/*
 * Shows the rows of one data file of a scenario; the markup supplies its DetailViewModel, and
 * LoadFromLocalFile reads the file with the field header override set here.
 */
using System.Threading.Tasks;
using RalraTia.Client.WPF.ViewModels;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for DetailView.xaml
    /// </summary>
    public partial class DetailView : RadWindow
    {
        public DetailViewModel ViewModel => this.DataContext as DetailViewModel;

        public DetailView(string scenarioId)
        {
            InitializeComponent();
            ViewModel.ScenarioId = scenarioId;
        }

        public string FieldHeaderOverride
        {
            get => ViewModel.FieldHeaderOverride;
            set => ViewModel.FieldHeaderOverride = value;
        }

        public Task LoadFromLocalFile(string path) => ViewModel.LoadFromLocal(path);
    }
}
