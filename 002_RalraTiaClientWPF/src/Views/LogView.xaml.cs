/*
 * Opens a log window owned by the main window and passes the run ID and log type to the view model
 * that the markup supplies as DataContext. The optimizer log file is loaded at once only when the
 * type is exactly "optimizer".
 */
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;

using System;
using System.ComponentModel.Composition.Primitives;
using System.Windows;

using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for LogView.xaml
    /// </summary>
    public partial class LogView : RadWindow
    {
        private LogViewModel viewModel;

        public LogViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    viewModel = this.DataContext as LogViewModel;
                }
                return viewModel;
            }
        }

        public LogView(Guid runID, string logType)
        {
            this.Owner = Application.Current.MainWindow;
            // This has to run first, because the DataContext that ViewModel reads comes from the
            // markup.
            InitializeComponent();

            ViewModel.RunID = runID;
            ViewModel.LogType = logType;

            if (logType == "optimizer")
            {
                viewModel.LoadOptimizerLogFile();
            }
        }
    }
}
