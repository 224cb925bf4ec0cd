/*
 * A six-page wizard window for adding a scenario to a project, with its view model created by the
 * XAML DataContext. Page 1 holds the source-type radio buttons; ProcessSourceTypeChange enables
 * pages 2 to 5 for the chosen type, and the Next and Previous handlers skip disabled pages, so the
 * enabled set decides the route. Finishing sets DialogResult to true; any other completion sets it
 * to false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Wizard;

using RalraTia.Client.WPF.ViewModels;
using RalraTia.Client.WPF.Models;
using RalraTia.Model.Enums;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for AddScenarioView.xaml
    /// </summary>
    public partial class AddScenarioView : RadWindow
    {
        #region Constructor(s)
        public AddScenarioView(Project proj)
        {
            this.Owner = System.Windows.Application.Current.MainWindow;
            InitializeComponent();
            if (!ViewModel.IsInDesignMode)
            {
                wiz.SelectedPageIndex = 0;
            }

            ViewModel.AvailableScenarios.AddRange(proj.Scenarios);
            ViewModel.ProjectName = proj.Name;

        }

        /// <summary>
        /// For a chosen file: its name without extension becomes the scenario name, it serves as
        /// both source and target, and the source type is fixed to select.
        /// </summary>
        public AddScenarioView(Project proj, string filename)
        {
            this.Owner = System.Windows.Application.Current.MainWindow;
            InitializeComponent();
            if (!ViewModel.IsInDesignMode)
            {
                wiz.SelectedPageIndex = 0;
            }

            ViewModel.AvailableScenarios.AddRange(proj.Scenarios);
            ViewModel.ProjectName = proj.Name;
            ViewModel.Name = System.IO.Path.GetFileNameWithoutExtension(filename);
            ViewModel.SourceFile = filename;
            ViewModel.TargetFile = filename;

            ViewModel.SourceType = "select";

            // Disabled so neither Next nor Previous can land on the source-type choice.
            wiz.WizardPages[1].IsEnabled = false;

            // Called directly because no Checked event fires for the preset type.
            ProcessSourceTypeChange();

        }
        #endregion Constructor(s)

        #region Public Properties

        /// <summary>
        /// Null when the DataContext is not an AddScenarioViewModel.
        /// </summary>
        public AddScenarioViewModel ViewModel { 
            get
            {
                return this.DataContext as AddScenarioViewModel;
            }
            set 
            { 
                if (this.DataContext != value)
                { 
                    this.DataContext = value; 
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Wizard Finish handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadWizard_Finish(object sender, NavigationButtonsEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Source Type radiobutton checked handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The Uid names the source type and matches the cases in ProcessSourceTypeChange.
            ViewModel.SourceType = (sender as RadRadioButton).Uid;
            ProcessSourceTypeChange();

        }

        /// <summary>
        /// Pages are taken by fixed position 2 to 5, so reordering the XAML pages changes what each
        /// case enables. Download enables options and finish, copy enables local and finish, select
        /// only the server page; any other type leaves pages unchanged.
        /// </summary>
        private void ProcessSourceTypeChange()
        {
            int i = 2;
            WizardPage optPage = wiz.WizardPages[i++];
            WizardPage localPage = wiz.WizardPages[i++];
            WizardPage serverPage = wiz.WizardPages[i++];
            WizardPage finishPage = wiz.WizardPages[i++];

            switch (ViewModel.SourceType.ToLower())
            {
                case "download":
                    optPage.IsEnabled = true;
                    localPage.IsEnabled = false;
                    serverPage.IsEnabled = false;
                    finishPage.IsEnabled = true;
                    break;
                case "copy":
                    optPage.IsEnabled = false;
                    localPage.IsEnabled = true;
                    serverPage.IsEnabled = false;
                    finishPage.IsEnabled = true;
                    break;
                case "select":
                    optPage.IsEnabled = false;
                    localPage.IsEnabled = false;
                    serverPage.IsEnabled = true;
                    finishPage.IsEnabled = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Searches forward for the first enabled page: with download, Next from page 2 skips
        /// disabled pages 3 and 4 and lands on 5. With no enabled page after it, it stays put.
        /// </summary>
        private void RadWizard_Next(object sender, NavigationButtonsEventArgs e)
        {
            RadWizard sen = sender as RadWizard;
            if (sen != null)
            {
                int currentPage = sen.SelectedPageIndex;
                int count = sen.WizardPages.Count;
                int newPage = 0;
                for (newPage = currentPage + 1; newPage < count; newPage++)
                {
                    if (sen.WizardPages[newPage].IsEnabled)
                        break;
                }
                e.SelectedPageIndex = newPage < count ? newPage : currentPage;

            }
        }

        /// <summary>
        /// Searches backward the same way: with copy, Previous from page 5 skips disabled page 4
        /// and returns to 3.
        /// </summary>
        private void wiz_Previous(object sender, NavigationButtonsEventArgs e)
        {
            int currentPage = wiz.SelectedPageIndex;
            int newPage = 0;
            for (newPage = currentPage - 1; newPage >= 0; newPage--)
            {
                if (wiz.WizardPages[newPage].IsEnabled)
                    break;
            }
            e.SelectedPageIndex = newPage;
        }
        #endregion

        private void wiz_Completed(object sender, WizardCompletedEventArgs e)
        {
            if (e.Action == WizardCompletionAction.Finish)
                this.DialogResult = true;
            else
                this.DialogResult = false;

            this.Close();
        }
    }
}
