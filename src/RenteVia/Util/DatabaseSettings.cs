/*
 * Holds the parts of an OLE DB connection string (source, catalog, authentication mode, user name,
 * password and persist flag) so they can be edited separately and put back together. The
 * constructor passes the given string to Load, which, if the base Init accepts it, reads the
 * database and source from an OleDbConnection and parses the security keys by hand. After
 * properties change, BuildString writes a new string into the base ConnectionString and
 * TestConnection checks that string with Init; call BuildString first, or the test uses the
 * previous string.
 */
using System;
using System.Data.OleDb;

namespace RenteVia.Util
{
    public class DatabaseSettings : SyvonixDAL.Query
    {
        public enum eSecurityMode
        {
            WindowsAuthentication = 0,
            UseUserNameAndPassword
        }

        const string WINDOWS_AUTHENTICATION_KEY = "Integrated Security";
        const string WINDOWS_AUTHENTICATION_VALUE = "SSPI";
        const string USER_NAME = "User ID";
        const string USER_PASSWORD = "Password";
        const string SAVE_PASSWORD = "Persist Security Info";

        string m_strDatabaseName = String.Empty;
        string m_strDatabaseSource = String.Empty;
        /// <summary>
        /// Stays UseUserNameAndPassword when Init rejects the string, because Load then returns
        /// before any parsing.
        /// </summary>
        eSecurityMode m_mySecurityMode = eSecurityMode.UseUserNameAndPassword;
        string m_strUserName = String.Empty;
        string m_strPassword = String.Empty;
        bool m_isBlankPassword = false;
        bool m_isSavePassword = false;

        public DatabaseSettings(string DatabaseName, string ConnectionString)
		{
            m_strDatabaseName = DatabaseName;
            m_strDatabaseSource = DatabaseSource;
            base.ConnectionString = string.Empty;
            Load(ConnectionString);
		}

        private void Load(string ConnectionString)
        {
            if (!Init(ConnectionString)) return;
            
            OleDbConnection cnDB = new OleDbConnection(base.ConnectionString);
            // An empty Database keeps the name that was passed to the constructor.
            if (cnDB.Database != String.Empty)
            {
                m_strDatabaseName = cnDB.Database;
            }
            m_strDatabaseSource = cnDB.DataSource;

            // Keys are trimmed and uppercased, and the first occurrence wins. Values are not
            // trimmed and run from the first '=' to the ';'. Empty segments, like the ";;"
            // BuildString writes for non-SQL Server providers, are skipped.
            string[] arPair = base.ConnectionString.Split(new char[]{';'});
            System.Collections.Hashtable arSecurity = new System.Collections.Hashtable();
            foreach (string strPair in arPair)
            {
                string[] arData = strPair.Split(new char[]{'='}, 2);
                if (arData[0].Trim() == String.Empty) continue;
                if (arSecurity.ContainsKey(arData[0].Trim().ToUpper())) continue;

                if (arData.Length == 1) arSecurity.Add(arData[0].Trim().ToUpper(), String.Empty);
                else if (arData.Length > 1) arSecurity.Add(arData[0].Trim().ToUpper(), arData[1]);
            }

            // Windows Authentication (for sqlserver), unless Integrated Security is false or no.
            string strIntegrated = arSecurity.ContainsKey(WINDOWS_AUTHENTICATION_KEY.ToUpper()) ? arSecurity[WINDOWS_AUTHENTICATION_KEY.ToUpper()].ToString().Trim().ToUpper() : "FALSE";
            // The value is trimmed and uppercased, so SSPI, true or a key with no '=' all select
            // Windows authentication, while ' no ' becomes NO and selects user name and password;
            // a missing key counts as FALSE.
            if (strIntegrated != "FALSE" && strIntegrated != "NO")
            {
                m_mySecurityMode = eSecurityMode.WindowsAuthentication;
            }
            else
            {
                m_mySecurityMode = eSecurityMode.UseUserNameAndPassword;

                if (arSecurity.ContainsKey(USER_NAME.ToUpper()))
                {
                    m_strUserName = arSecurity[USER_NAME.ToUpper()].ToString();
                }
                if (arSecurity.ContainsKey(USER_PASSWORD.ToUpper()))
                {
                    m_strPassword = arSecurity[USER_PASSWORD.ToUpper()].ToString();
                }
                // An absent or empty Password marks the password as blank; Load only ever sets
                // this flag and never clears it.
                if (m_strPassword == String.Empty)
                {
                    m_isBlankPassword = true;
                }
                
                // Persist Security Info is read only when a password is present; if the conversion
                // throws, saving is turned on.
                if (!m_isBlankPassword && arSecurity.ContainsKey(SAVE_PASSWORD.ToUpper()))
                {
                    try
                    {
                        m_isSavePassword = SyvonixCommon.Converter.ToBoolean(arSecurity[SAVE_PASSWORD.ToUpper()].ToString());
                    }
                    catch
                    {
                        m_isSavePassword = true;
                    }
                }
            }
        }

        #region Propertys

        public string DatabaseName
        {
            set { m_strDatabaseName = value; }
            get { return m_strDatabaseName; }
        }

        public string DatabaseSource
        {
            set { m_strDatabaseSource = value; }
            get { return m_strDatabaseSource; }
        }

        public eSecurityMode SecurityMode
        {
            set { m_mySecurityMode = value; }
            get { return m_mySecurityMode; }
        }

        public string UserName
        {
            set { m_strUserName = value; }
            get { return m_strUserName; }
        }

        public string Password
        {
            set { m_strPassword = value; }
            get { return m_strPassword; }
        }

        public bool IsBlankPassword
        {
            set { m_isBlankPassword = value; }
            get { return m_isBlankPassword; }
        }

        public bool IsSavePassword
        {
            set { m_isSavePassword = value; }
            get { return m_isSavePassword; }
        }
        #endregion

        public void BuildString()
        {
            string strProvider = "Microsoft.Jet.OLEDB.4.0";
            if (Provider == eProvider.SQLServer) strProvider = "SQLOLEDB.1";
            string strData = "";
            if (Provider == eProvider.SQLServer)
                strData = String.Format("Initial Catalog={0}", m_strDatabaseName);
            // For SQL Server with Windows authentication, source srv and name db, this gives
            // Provider=SQLOLEDB.1;Data Source=srv;Initial Catalog=db;Integrated Security=SSPI. For
            // other providers the empty catalog leaves ';;' in the string, which Load skips when
            // it reads the string back.
            ConnectionString = String.Format("Provider={0};Data Source={1};{2};{3}", strProvider, m_strDatabaseSource, strData, GetSecurityString());
        }

        private string GetSecurityString()
        {
            if (Provider == eProvider.SQLServer &&
                SecurityMode == eSecurityMode.WindowsAuthentication)
            {
                // Windows authentication applies only to SQL Server; for other providers the user
                // name and password branch is used whatever SecurityMode says.
                return WINDOWS_AUTHENTICATION_KEY + "=" + WINDOWS_AUTHENTICATION_VALUE;
            }
            else
            {
                string strUserName = (m_strUserName != String.Empty) ? USER_NAME + "=" + m_strUserName + ";" : String.Empty;
                string strPassword = m_strPassword;
                // IsBlankPassword suppresses the password even when Password holds text.
                if (m_isBlankPassword) strPassword = String.Empty;
                strPassword = (strPassword != String.Empty) ? USER_PASSWORD + "=" + strPassword + ";" : String.Empty;

                // bool.ToString writes True or False; the result ends in ';' and includes User ID
                // and Password only when they are non-empty, for example Persist Security
                // Info=False;User ID=u;
                string strSecurityInfo = SAVE_PASSWORD + "=" + m_isSavePassword.ToString() + ";";
                return strSecurityInfo + strUserName + strPassword;
            }
        }

        public bool TestConnection()
        {
            // Checks the current ConnectionString as last set, without rebuilding it from the
            // properties.
            return Init(ConnectionString);
        }
    }
}
