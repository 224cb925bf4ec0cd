/*
 * Alert window whose view model comes from its XAML DataContext; ViewModel casts and caches it on
 * first read, and LoadData hands the id and alert source, Optimization by default, to
 * LoadDataAsync without awaiting it.
 */
using System.Windows.Controls;
using System.Windows.Data;
using RalraTia.Client.WPF.ViewModels;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for AlertsView.xaml
    /// </summary>
    public partial class AlertsView : RadWindow
    {
        public AlertsView()
        {
            InitializeComponent();
            // The view model fills Alerts on a worker thread; the grid takes its changes on the UI thread.
            BindingOperations.EnableCollectionSynchronization(ViewModel.Alerts, ViewModel.Alerts);
        }
        public AlertsViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                {
                    _viewModel = DataContext as AlertsViewModel;
                }

                return _viewModel;
            }
        }
        private AlertsViewModel _viewModel;

        public void LoadData(string id, Model.Enums.AlertSource alertSource = Model.Enums.AlertSource.Optimization)
        {
            ViewModel.LoadDataAsync(id, alertSource);
        }

    }
}
