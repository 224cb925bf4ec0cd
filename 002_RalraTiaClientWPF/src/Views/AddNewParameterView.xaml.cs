/*
 * A dialog window that is its own binding source: the constructor fills ParameterTypes with the
 * names of OptParameterType, selects the first, then sets DataContext to itself. The four string
 * properties raise PropertyChanged only when the value really changes. The OK button sets
 * DialogResult to true and closes the window, after which the caller reads ParamName, ParamValue,
 * SelectedParameterType and Description from the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for AddNewParameterView.xaml
    /// </summary>
    public partial class AddNewParameterView : RadWindow, INotifyPropertyChanged
    {
        #region fields
        public List<string> ParameterTypes { get; set; } = new List<string>();

        private string _ParamName = string.Empty;
        private string _ParamValue = string.Empty;
        private string _SelectedParameterType = string.Empty;
        private string _Description = string.Empty;

        #endregion
        public AddNewParameterView()
        {
            InitializeComponent();
            ParameterTypes.AddRange(Enum.GetNames(typeof(RalraTia.Model.Enums.OptParameterType)));
            // FirstOrDefault gives null when the enum has no names.
            SelectedParameterType = ParameterTypes.FirstOrDefault();
            // Set last, so bindings attach to values already filled in rather than following each
            // change.
            DataContext = this;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }


        #region public members
        public string ParamName
        {
            get { return _ParamName; }
            set 
            { 
                if (value != _ParamName)
                {
                    _ParamName = value;
                    OnPropertyChanged("ParamName");
                }
            }
        }

        public string ParamValue
        {
            get { return _ParamValue; }
            set
            {
                if (value != _ParamValue)
                {
                    _ParamValue = value;
                    OnPropertyChanged("ParamValue");
                }
            }
        }

        public string SelectedParameterType
        {
            get { return _SelectedParameterType; }
            set
            {
                if (value != _SelectedParameterType)
                {
                    _SelectedParameterType = value;
                    OnPropertyChanged("SelectedParameterType");
                }
            }
        }

        public string Description
        {
            get { return _Description; }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter passes its own name as a literal string, which must match the property for
        /// a binding to refresh.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
