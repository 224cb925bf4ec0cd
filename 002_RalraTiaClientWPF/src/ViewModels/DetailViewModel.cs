/*
 * Exposes rows read from a local report file for binding, with a title built from the scenario
 * name and the file name. Setting ScenarioId first creates the MyDataRowLoader that LoadFromLocal,
 * the ScenarioId getter and SplitChar all go through, so it must be set before any of them is
 * used.
 */
using RalraTia.Client.WPF.Models;
using System.Collections.Generic;

namespace RalraTia.Client.WPF.ViewModels
{
    public class DetailViewModel : RalraTia.Client.WPF.ViewModels.ViewModelBase
    {
        private MyDataRowLoader _rowLoader;
        private bool _IsBusy;

        public string FieldHeaderOverride { get; set; }

        /// <summary>
        /// Only the first assignment creates the loader and looks up ScenarioName. Later
        /// assignments change the loader's Container but keep the first name.
        /// </summary>
        public string ScenarioId
        {
            get => _rowLoader.Container;

            set
            {
                if (_rowLoader == null)
                {
                    _rowLoader = new MyDataRowLoader(value);
                    ScenarioName = RalraTia.Client.WPF.ViewModels.ViewModelLocator.MainViewModel.GetScenarioName(value);
                }
                _rowLoader.Container = value;
            }
        }

        public string ScenarioName { get; set; }

        /// <summary>
        /// The try/finally wraps the awaited task, so IsBusy is cleared even if processing throws.
        /// </summary>
        public async System.Threading.Tasks.Task LoadFromLocal(string FileName)
        {
            IsBusy = true;
            try
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    StatusBarManager.Current.StatusMessage = "Opening report from cache " + FileName;
                    // The override is copied into the loader on each load, so changing it
                    // afterwards affects only the next load.
                    _rowLoader.FieldHeaderOverride = FieldHeaderOverride;
                    StatusBarManager.Current.StatusMessage = "Field Headers " + FieldHeaderOverride;
                    // ToList forces the whole file to be processed on the background task and
                    // replaces Data with a new list.
                    this.Data = System.Linq.Enumerable.ToList(_rowLoader.ProcessLocalFile(FileName));
                    GetTitle(FileName);
                });
            }
            finally
            {
                IsBusy = false;
            }
        }

        private string _Status = string.Empty;

        public string Status { get => _Status; set { if (value != _Status) { _Status = value; this.OnPropertyChanged(b => b.Status); } } }

        private void GetTitle(string fileName)
        {
            // For example, ScenarioName "Alpha" and file "reports/Q1.csv" give the title "Alpha -
            // Q1".
            this.Title = ScenarioName + " - " + System.IO.Path.GetFileNameWithoutExtension(fileName);
        }

        public char SplitChar { get => _rowLoader.SplitChar; set => _rowLoader.SplitChar = value; }

        private List<MyDataRow> _Data = new List<MyDataRow>();

        public List<MyDataRow> Data
        {
            get => _Data;
            set
            {
                if (value != _Data)
                {
                    _Data = value;
                    this.OnPropertyChanged(b => b.Data);
                }
            }
        }

        public bool IsBusy { get => _IsBusy; set { if (value != _IsBusy) { _IsBusy = value; this.OnPropertyChanged(b => b.IsBusy); } } }

        private string _Title = string.Empty;
        public string Title { get => _Title; set { if (value != _Title) { _Title = value; this.OnPropertyChanged(b => b.Title); } } }
    }
}
