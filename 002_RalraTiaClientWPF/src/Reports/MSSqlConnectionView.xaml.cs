/*
 * Dialog that edits a SQL Server connection string by binding its fields to a
 * SqlConnectionStringBuilder. The caller reads ConnectionBuilder.ConnectionString once the dialog
 * returns true.
 */
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Reports
{
    /// <summary>
    /// Interaction logic for MSSqlConnectionView.xaml
    /// </summary>
    public partial class MSSqlConnectionView : Window
    {
        private SqlConnectionStringBuilder _connectionBuilder;

        public MSSqlConnectionView(string connectionString)
        {
            InitializeComponent();

            // ConnectionBuilder is taken from the DataContext present after InitializeComponent,
            // so it must already be a SqlConnectionStringBuilder at this point.
            ConnectionBuilder.ConnectionString = connectionString;
            DataContext = null;
            DataContext = ConnectionBuilder;
        }

        public SqlConnectionStringBuilder ConnectionBuilder
        {
            get
            {
                if (_connectionBuilder == null)
                {
                    // Cached on first access, so later DataContext changes are not picked up.
                    _connectionBuilder = this.DataContext as SqlConnectionStringBuilder;
                }
                return _connectionBuilder;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }

    }
}
