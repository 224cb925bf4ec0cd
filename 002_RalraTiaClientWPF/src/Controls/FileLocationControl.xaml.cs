/*
 * A labelled path box with a "..." button that opens a Windows Forms file or folder dialog and
 * writes the chosen path back into FileLocation. The XAML template binds to the display options
 * below through the inner Grid, whose DataContext is the control itself. IsFolderSelection picks
 * which dialog the button opens. When the parent directory of the current FileLocation exists,
 * that location decides where the dialog starts. Cancelling either dialog leaves FileLocation as
 * it was.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace RalraTia.Client.WPF.Controls
{
    public partial class FileLocationControl : UserControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
           "Title", typeof(string), typeof(FileLocationControl));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Registered without two-way default metadata, so a host that wants the picked path back
        /// in its view model has to bind FileLocation with Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty FileLocationProperty = DependencyProperty.Register(
           "FileLocation", typeof(string), typeof(FileLocationControl));

        public string FileLocation
        {
            get { return (string)GetValue(FileLocationProperty); }
            set { SetValue(FileLocationProperty, value); }
        }

        /// <summary>
        /// False opens a file dialog and true a folder browser; the value is read on every click,
        /// so it may change between clicks.
        /// </summary>
        public static readonly DependencyProperty IsFolderSelectionProperty = DependencyProperty.Register(
           "IsFolderSelection", typeof(bool), typeof(FileLocationControl));

        public bool IsFolderSelection
        {
            get { return (bool)GetValue(IsFolderSelectionProperty); }
            set { SetValue(IsFolderSelectionProperty, value); }
        }

        /// <summary>
        /// Kept as a string and passed through the TextBox Height binding, which converts it to a
        /// length; the default "25" gives a box 25 units high.
        /// </summary>
        public static readonly DependencyProperty FileLocationHeightProperty = DependencyProperty.Register(
           "FileLocationHeight", typeof(string), typeof(FileLocationControl), new PropertyMetadata("25"));

        public string FileLocationHeight
        {
            get { return (string)GetValue(FileLocationHeightProperty); }
            set { SetValue(FileLocationHeightProperty, value); }
        }

        /// <summary>
        /// Passed unchanged to OpenFileDialog.Filter, so it must use the Windows Forms
        /// "description|pattern" form, e.g. "CSV files|*.csv"; folder selection ignores it.
        /// </summary>
        public static readonly DependencyProperty FileFilterProperty = DependencyProperty.Register(
           "FileFilter", typeof(string), typeof(FileLocationControl));

        public string FileFilter
        {
            get { return (string)GetValue(FileFilterProperty); }
            set { SetValue(FileFilterProperty, value); }
        }

        /// <summary>
        /// True collapses the text box, leaving only the title and the button.
        /// </summary>
        public static readonly DependencyProperty HideFilePathProperty = DependencyProperty.Register(
           "HideFilePath", typeof(bool), typeof(FileLocationControl));

        public bool HideFilePath
        {
            get { return (bool)GetValue(HideFilePathProperty); }
            set { SetValue(HideFilePathProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so long paths wrap unless a host turns wrapping off.
        /// </summary>
        public static readonly DependencyProperty WrapEnabledProperty = DependencyProperty.Register(
           "WrapEnabled", typeof(bool), typeof(FileLocationControl), new PropertyMetadata(true));

        public bool WrapEnabled
        {
            get { return (bool)GetValue(WrapEnabledProperty); }
            set { SetValue(WrapEnabledProperty, value); }
        }

        /// <summary>
        /// Only colours the text box border IndianRed; the control sets no validation of its own.
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register(
           "HasError", typeof(bool), typeof(FileLocationControl));

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        public FileLocationControl()
        {
            // InitializeComponent has to run first so that Content holds the template Grid. The
            // Grid, not the control, gets this as DataContext, so the template binds to the
            // control's own properties while the host's DataContext still reaches the control for
            // its outward bindings.
            InitializeComponent();

            ((FrameworkElement)Content).DataContext = this;
        }

        private void FolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (!IsFolderSelection)
            {
                using (var d = new System.Windows.Forms.OpenFileDialog())
                {
                    d.Filter = FileFilter;

                    // Starts the dialog in the folder of the current path, e.g. "C:\data\net.csv"
                    // gives "C:\data", but only when that folder exists.
                    if (!string.IsNullOrEmpty(FileLocation) && Directory.Exists(Path.GetDirectoryName(FileLocation)))
                    {
                        d.InitialDirectory = Path.GetDirectoryName(FileLocation);
                    }

                    // Makes the dialog put the process current directory back after it closes, so
                    // browsing does not shift relative paths elsewhere.
                    d.RestoreDirectory = true;
                    if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        FileLocation = d.FileName;
                    }
                }
            }
            else
            {
                using (var f = new System.Windows.Forms.FolderBrowserDialog())
                {
                    if (!string.IsNullOrEmpty(FileLocation) && Directory.Exists(Path.GetDirectoryName(FileLocation)))
                    {
                        // Preselects the current location in the browser when its parent folder
                        // exists.
                        f.SelectedPath = FileLocation;
                    }
                    
                    if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string sFolderName = f.SelectedPath;
                        // Appends a separator so folder values always end in one, e.g. "C:\data"
                        // becomes "C:\data\" while "C:\" stays as it is; callers can then append
                        // file names directly.
                        if (!sFolderName.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            sFolderName = sFolderName + Path.DirectorySeparatorChar;
                        }
                        FileLocation = sFolderName;
                    }
                }
            }
        }

    }
}
