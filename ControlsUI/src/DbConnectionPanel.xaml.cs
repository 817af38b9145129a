/*
 * Builds and parses database connection strings through a WPF panel that serves either Oracle or
 * MS SQL. The connection type is kept only in the heights of grid rows. ConnectionString's getter
 * fills one of three templates from the text boxes. Its setter splits a string into key/value
 * pairs and fills the boxes, switching type and authentication mode as keys are met.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Security.Principal;

namespace ControlsUI
{
    public partial class DbConnectionPanel : UserControl
    {
        /// <summary>
        /// Keys are matched exactly and case-sensitively by SetConnectionString, so a key with
        /// other casing or surrounding spaces is not recognised.
        /// </summary>
        private const string DATA_SOURCE = "Data Source";
        private const string USER_ID = "User ID";
        private const string PASSWORD = "Password";
        private const string INITIAL_CATALOG = "Initial Catalog";
        private const string INTEGRATED_SECURITY = "Integrated Security";

        private const string WindowsAutSqlConnStringFormat = "Data Source={0};" +
                                                             "Initial Catalog={1};" +
                                                             "Integrated Security=True";
        private const string SqlServerAutSqlConnStringFormat = "Data Source={0};" +
                                                               "Initial Catalog={1};" +
                                                               "User ID={2};" +
                                                               "Password={3}";
        private const string OracleConnStringFormat = "Data Source={0};" +
                                                      "User ID={1};" +
                                                      "Unicode=True;" +
                                                      "Password={2};";


        public enum ConnectionType
        {
            Oracle = 0,
            MsSql
        }

        /// <summary>
        /// The type is not stored; it is inferred from hideRow, which has Auto height only in MsSql
        /// mode.
        /// </summary>
        public ConnectionType SelectedConnectionType
        {
            get
            {
                ConnectionType connectionType = ConnectionType.Oracle;
                if (hideRow.Height == GridLength.Auto)
                    connectionType = ConnectionType.MsSql;

                return connectionType;
            }
            set
            {
                // Showing the host and catalog rows and fixing the catalog to "RegistrationToken"
                // puts the panel in MsSql mode. ComboBoxSelectionChanged then syncs the user and
                // password boxes with the current authentication choice.
                if (value == ConnectionType.MsSql)
                {
                    hideHostRow.Height = GridLength.Auto;
                    hideRow.Height = GridLength.Auto;
                    tbDatabase.Text = "RegistrationToken";
                    tbDatabase.IsReadOnly = true;

                    ComboBoxSelectionChanged();
                }
                else
                {
                    tbDatabase.IsReadOnly = false;
                    // Zero height hides the rows, which the getter reads back as Oracle.
                    hideHostRow.Height = new GridLength(0);
                    hideRow.Height = new GridLength(0);
                }
            }
        }


        public DbConnectionPanel()
        {
            InitializeComponent();
        }

        public DbConnectionPanel(ConnectionType connectionType)
            : this()
        {
            SelectedConnectionType = connectionType;
        }

        public Style TextBlockStyle
        {
            get { return tbDatabase.Style; }
            set
            {
                tbDatabase.Style = value;
                tbUser.Style = value;
                pbPassword.Style = value;
            }
        }

        public Style ComboBoxStyle
        {
            get { return cbAudentify.Style; }
            set { cbAudentify.Style = value; }
        }

        public string ConnectionString
        {
            get { return GetConnectionString(); }
            set { SetConnectionString(value); }
        }

        /// <summary>
        /// For Oracle the database box supplies Data Source and the host box is unused. For MsSql,
        /// combo index 0 yields the integrated-security template with no credentials.
        /// </summary>
        private string GetConnectionString()
        {
            if (SelectedConnectionType == ConnectionType.MsSql)
            {
                if (cbAudentify.SelectedIndex == 0)
                    return string.Format(WindowsAutSqlConnStringFormat, tbHost.Text, tbDatabase.Text);

                return string.Format(SqlServerAutSqlConnStringFormat, tbHost.Text, tbDatabase.Text,
                                     tbUser.Text, pbPassword.Password);
            }

            return string.Format(OracleConnStringFormat, tbDatabase.Text, tbUser.Text, pbPassword.Password);
        }

        private void SetConnectionString(string connectionString)
        {
            // Defaults are reset to Oracle with SQL Server login, so a string with no Initial
            // Catalog or Integrated Security key keeps them.
            string[] args = connectionString.Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries);
            cbAudentify.SelectedIndex = 1;
            SelectedConnectionType = ConnectionType.Oracle;

            foreach (string arg in args)
            {
                // Splitting at the first '=' only keeps values intact: "Password=a=b" gives key
                // "Password" and value "a=b".
                string[] block = arg.Split(new[] { '=' }, 2);

                // Keys outside the five constants, such as Oracle's Unicode, are skipped.
                switch (block[0])
                {
                    // Both boxes take the value because its meaning depends on the type, which may
                    // only be settled once Initial Catalog is seen.
                    case DATA_SOURCE:
                        tbDatabase.Text = block[1];
                        tbHost.Text = block[1];
                        tbDatabase.IsReadOnly = false;
                        break;

                    case INITIAL_CATALOG:
                        // The catalog's own value is not used. Switching type here runs
                        // ComboBoxSelectionChanged, which clears the user box while index 1 is
                        // selected. A User ID pair placed before Initial Catalog is therefore
                        // lost.
                        SelectedConnectionType = ConnectionType.MsSql;
                        tbDatabase.Text = "RegistrationToken";
                        tbDatabase.IsReadOnly = true;
                        break;

                    case USER_ID:
                        tbUser.Text = block[1];
                        break;

                    case PASSWORD:
                        pbPassword.Password = block[1];
                        break;

                    case INTEGRATED_SECURITY:
                        cbAudentify.SelectedIndex = 0;
                        break;
                }
            }
        }

        private void ComboBoxSelectionChanged()
        {
            // Returns early when the named controls do not exist yet, as can happen if the
            // selection event fires while the markup is loading.
            if (cbAudentify == null || tbUser == null || pbPassword == null)
                return;

            if (cbAudentify.SelectedIndex == 0)
            {
                // With Windows login, the user box shows the current account name read-only, and
                // the password is cleared and disabled.
                tbUser.Text = WindowsIdentity.GetCurrent().Name;
                tbUser.IsReadOnly = true;
                pbPassword.Password = string.Empty;
                pbPassword.IsEnabled = false;
                tbUser.ToolTip = tbUser.Text;
            }
            else
            {
                pbPassword.IsEnabled = true;
                // Switching back to SQL Server login discards the shown account name so a user can
                // be typed.
                tbUser.Text = string.Empty;
                tbUser.IsReadOnly = false;
                tbUser.ToolTip = null;
            }
        }

        private void cbAudentify_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBoxSelectionChanged();
        }
    }
}
