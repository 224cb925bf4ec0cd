/*
 * A modal first-run setup window whose dialog result tells the caller whether setup finished. The
 * view model comes from the markup's DataContext, and license validation starts without being
 * awaited once the content renders. A property-change handler copies UserIDIsGood into the license
 * page's AllowNext. Closing by any route reports Success as the DialogResult, so a window closed
 * before finishing yields false.
 */
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;

using System;
using System.ComponentModel;
using System.Windows;

using Telerik.Windows.Controls;

using WinForms = System.Windows.Forms;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for SetupWizardView.xaml
    /// </summary>
    public partial class SetupWizardView : Window
    {
        private bool success = false;

        public bool Success
        {
            get
            {
                return success;
            }
            set
            {
                if (this.success != value)
                {
                    this.success = value;
                }
            }
        }

        public SetupWizardViewModel ViewModel { get; set; }

        public SetupWizardView()
        {
            InitializeComponent();
            ViewModel = this.DataContext as SetupWizardViewModel;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // The first page is selected only at run time, not in design mode.
            if (!ViewModel.IsInDesignMode)
            {
                // THIS IS NEEDED!!!! Ignore XAML markup. Won't work without this...
                wiz.SelectedPageIndex = 0;
            }

        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UserIDIsGood")
            {
                licensePage.AllowNext = ViewModel.UserIDIsGood;
            }
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.DialogResult = Success;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            ViewModel.ValidateLicense().ConfigureAwait(false);
        }

        private void wiz_Finish(object sender, NavigationButtonsEventArgs e)
        {
            // Success must be set first, because assigning DialogResult closes the window, and
            // Window_Closing then assigns DialogResult again from Success.
            Success = true;
            this.DialogResult = Success;
        }
    }
}
