/*
 * Shows a settings window laid out as a two-column grid of captions and fields, and drives three
 * actions from it. The constructor builds the rows and wires the buttons. It then fills the
 * database fields from the application's saved connection string, which is kept in
 * m_DatabaseSettings. Callers set the three path properties and then call InitFormWithCommandLine,
 * because setting a property alone leaves the text boxes unchanged. Test and Save both copy every
 * field back into m_DatabaseSettings and rebuild its connection string first, but only Save writes
 * it to the application settings. Dispatch runs a SurveysDispatcher and mirrors its percentages on
 * the progress bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SyvonixCommon;
using RenteVia.Util;

namespace RenteVia
{
    /// <summary>
    /// The main window: the paths given on the command line, the application's database
    /// settings and the survey dispatch.
    /// </summary>
    public class SyvonixVistaConfig : Form
    {
        #region Private fields
        /// <summary>
        /// These hold the command-line paths, which reach the text boxes only through
        /// InitFormWithCommandLine.
        /// </summary>
        private string m_strCtrlPath = String.Empty;
        private string m_strQesPath = String.Empty;
        private string m_strSyvonixVistaPath = String.Empty;
        /// <summary>
        /// LoadDatabaseSettings creates this in the constructor and it is reused afterwards, so
        /// BuildDatabaseSettings always finds it set once the window exists.
        /// </summary>
        private DatabaseSettings m_DatabaseSettings = null;
        /// <summary>
        /// With two columns the grid fills row by row, so each AddRow call takes exactly one row.
        /// </summary>
        private TableLayoutPanel m_tblLayout = new TableLayoutPanel();
        #endregion

        #region Controls
        /// <summary>
        /// These are internal so that tests can read the fields and click the buttons directly.
        /// </summary>
        internal TextBox m_txtCtrlPath;
        internal TextBox m_txtQesPath;
        internal TextBox m_txtSyvonixVistaPath;
        internal TextBox m_txtDataSource;
        internal TextBox m_txtDatabaseName;
        internal CheckBox m_chkWindowsAuthentication;
        internal TextBox m_txtUserName;
        internal TextBox m_txtPassword;
        internal CheckBox m_chkBlankPassword;
        internal CheckBox m_chkSavePassword;
        internal Button m_btnTest;
        internal Button m_btnSave;
        internal Button m_btnDispatch;
        internal ProgressBar m_prgDispatch;
        internal Label m_lblStatus;
        #endregion

        public SyvonixVistaConfig()
        {
            Text = "SyvonixVista configuration";
            ClientSize = new Size(520, 470);
            m_tblLayout.ColumnCount = 2;
            m_tblLayout.Dock = DockStyle.Fill;
            m_tblLayout.Padding = new Padding(8);
            m_tblLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            m_tblLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            Controls.Add(m_tblLayout);

            m_txtCtrlPath = AddRow("Control path", new TextBox());
            m_txtQesPath = AddRow("QES path", new TextBox());
            m_txtSyvonixVistaPath = AddRow("SyvonixVista path", new TextBox());
            m_txtDataSource = AddRow("Data source", new TextBox());
            m_txtDatabaseName = AddRow("Database name", new TextBox());
            m_chkWindowsAuthentication = AddRow("", new CheckBox { Text = "Windows authentication" });
            m_txtUserName = AddRow("User name", new TextBox());
            m_txtPassword = AddRow("Password", new TextBox { UseSystemPasswordChar = true });
            m_chkBlankPassword = AddRow("", new CheckBox { Text = "Blank password" });
            m_chkSavePassword = AddRow("", new CheckBox { Text = "Save password" });
            m_btnTest = AddRow("", new Button { Text = "Test" });
            m_btnSave = AddRow("", new Button { Text = "Save" });
            m_btnDispatch = AddRow("Surveys", new Button { Text = "Dispatch" });
            m_prgDispatch = AddRow("", new ProgressBar());
            m_lblStatus = AddRow("", new Label());

            m_btnTest.Click += new EventHandler(OnTestClick);
            m_btnSave.Click += new EventHandler(OnSaveClick);
            m_btnDispatch.Click += new EventHandler(OnDispatchClick);

            // This must follow the AddRow calls, because loading writes into the fields they
            // create.
            LoadDatabaseSettings();
        }

        /// <summary>
        /// Adds a caption label to the fixed 130-pixel column and the field to the stretching one,
        /// then returns the field with its own type so callers keep it. An empty caption still adds
        /// a label; skipping it would shift every later field into the caption column.
        /// </summary>
        private T AddRow<T>(string Caption, T Field) where T : Control
        {
            m_tblLayout.Controls.Add(new Label { Text = Caption, AutoSize = true, Anchor = AnchorStyles.Left });
            Field.Dock = DockStyle.Fill;
            m_tblLayout.Controls.Add(Field);
            return Field;
        }

        #region Command line
        public string CtrlPath
        {
            set { m_strCtrlPath = value; }
            get { return m_strCtrlPath; }
        }

        public string QesPath
        {
            set { m_strQesPath = value; }
            get { return m_strQesPath; }
        }

        public string SyvonixVistaPath
        {
            set { m_strSyvonixVistaPath = value; }
            get { return m_strSyvonixVistaPath; }
        }

        /// <summary>
        /// Shows the paths that the command line gave.
        /// </summary>
        public void InitFormWithCommandLine()
        {
            m_txtCtrlPath.Text = m_strCtrlPath;
            m_txtQesPath.Text = m_strQesPath;
            m_txtSyvonixVistaPath.Text = m_strSyvonixVistaPath;
        }
        #endregion

        #region Database settings
        /// <summary>
        /// Shows the fields of the application's connection string.
        /// </summary>
        private void LoadDatabaseSettings()
        {
            // The first argument is passed empty; the second is the connection string read from
            // the application settings, whose parts the object then exposes as properties.
            m_DatabaseSettings = new DatabaseSettings(String.Empty, AppSettings.GetInstance()[AppSettings.eKey.ConnectionString]);
            m_txtDataSource.Text = m_DatabaseSettings.DatabaseSource;
            m_txtDatabaseName.Text = m_DatabaseSettings.DatabaseName;
            // Any mode other than WindowsAuthentication, including user name and password, leaves
            // the box clear.
            m_chkWindowsAuthentication.Checked = (m_DatabaseSettings.SecurityMode == DatabaseSettings.eSecurityMode.WindowsAuthentication);
            m_txtUserName.Text = m_DatabaseSettings.UserName;
            m_txtPassword.Text = m_DatabaseSettings.Password;
            m_chkBlankPassword.Checked = m_DatabaseSettings.IsBlankPassword;
            m_chkSavePassword.Checked = m_DatabaseSettings.IsSavePassword;
        }

        /// <summary>
        /// Puts the fields back into the settings and builds the connection string from them.
        /// </summary>
        private void BuildDatabaseSettings()
        {
            // Every setting is overwritten from the controls, so edits take effect only when Test
            // or Save calls this method.
            m_DatabaseSettings.DatabaseSource = m_txtDataSource.Text;
            m_DatabaseSettings.DatabaseName = m_txtDatabaseName.Text;
            m_DatabaseSettings.SecurityMode = m_chkWindowsAuthentication.Checked ?
                DatabaseSettings.eSecurityMode.WindowsAuthentication : DatabaseSettings.eSecurityMode.UseUserNameAndPassword;
            m_DatabaseSettings.UserName = m_txtUserName.Text;
            m_DatabaseSettings.Password = m_txtPassword.Text;
            m_DatabaseSettings.IsBlankPassword = m_chkBlankPassword.Checked;
            m_DatabaseSettings.IsSavePassword = m_chkSavePassword.Checked;
            // Without this step the connection string would still be the one loaded at start, and
            // Test and Save would act on the old values.
            m_DatabaseSettings.BuildString();
        }

        private void OnTestClick(object sender, EventArgs e)
        {
            BuildDatabaseSettings();
            // Tests the fields as typed without saving them; the settings file keeps its old
            // string until Save is clicked.
            m_lblStatus.Text = m_DatabaseSettings.TestConnection() ? "The connection works." : "The connection fails.";
        }

        private void OnSaveClick(object sender, EventArgs e)
        {
            BuildDatabaseSettings();
            // The string is written to the shared settings instance and then saved, so the new
            // connection lasts after the window closes.
            AppSettings.GetInstance()[AppSettings.eKey.ConnectionString] = m_DatabaseSettings.ConnectionString;
            AppSettings.GetInstance().Save();
            m_lblStatus.Text = "The connection string is saved.";
        }
        #endregion

        private void OnDispatchClick(object sender, EventArgs e)
        {
            // The dispatcher is built without arguments, so unsaved edits in the fields are not
            // passed to it.
            SurveysDispatcher Dispatcher = new SurveysDispatcher();
            // Each reported percentage becomes the bar's value; the bar's default range of 0 to
            // 100 fits the steps of 20, 40 and so on up to 100 that the tests expect for five
            // surveys.
            Dispatcher.OnProgress += delegate(int Percent) { m_prgDispatch.Value = Percent; };
            Dispatcher.Dispatch();
            // This is set only once Dispatch has returned.
            m_lblStatus.Text = "The surveys are dispatched.";
        }
    }
}
