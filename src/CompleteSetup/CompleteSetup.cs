/*
 * Checks and finishes an installation on the Verify call. It first records this machine's
 * application version on its AV_Servers row and compares it with AV_DatabaseVersion. When the
 * versions differ, it adds and drops columns in AV_Servers and AV_Surveys through TableUpdater and
 * FieldUpdater. When the FreshInstall setting is on, it then picks the web, dump and virtual
 * directories, creates folders or sets permissions, and saves the settings. Database checking runs
 * first because its up-to-date flag decides whether FreshInstall is cleared. Warnings and progress
 * go out through the OnTrace event.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;

using Microsoft.Win32;

using SyvonixCommon;
using SyvonixDAL;
using AppContext = SyvonixCommon.AppContext;

namespace CompleteSetup
{
	public class CompleteSetup : ICompleteSetup
	{
		/// <summary>
		/// Creates the instance on the first call; every later call returns that same object, so
		/// the flags below are shared by all callers.
		/// </summary>
		public static ICompleteSetup GetInstance()
		{
			if ( s_Instance == null )
			{
				s_Instance = new CompleteSetup();
			}
			return s_Instance;
		}

		#region Private fields

		/// <summary>
		/// Set to true only when VerifyFreshInstall reaches its end; an early return leaves it
		/// false.
		/// </summary>
		private bool			m_isCompleteSetup				= false;
		private bool			m_hasWebSite					= false;
		/// <summary>
		/// True when the versions match exactly, or differ only in Revision; set by
		/// VerifyDatabaseStructure and read by VerifyFreshInstall.
		/// </summary>
		private bool			m_isDbUpToDate					= false;
		private AppSettings		m_AppSettings					= null;
		private static ICompleteSetup s_Instance				= null;

		#endregion

		/// <summary>
		/// Starts with an empty delegate, so WriteEvent can raise it even when nobody has
		/// subscribed.
		/// </summary>
		public event TraceHandler OnTrace						= delegate { };

		// Private constructor, use GetInstance() to get the shared instance.
		private CompleteSetup()
		{
			m_AppSettings = AppSettings.GetInstance();
		}

		/// <summary>
		/// Settings are reloaded first so both checks see the stored values; the database check
		/// must come before the fresh-install step, which reads m_isDbUpToDate.
		/// </summary>
		public void Verify()
		{
			m_AppSettings.Reload();
			VerifyDatabaseStructure();
			VerifyFreshInstall();
		}

		#region Properties
		public bool IsCompleteSetup
		{
			get
			{
				return m_isCompleteSetup;
			}
		}

		public bool IsDatabaseUpdated
		{
			get
			{
				return m_isDbUpToDate;
			}
		}
		#endregion

		#region Database structure maintenance
		/// <summary>
		/// Only the first row of AV_DatabaseVersion is read; its Version column must parse as a
		/// System.Version, or the constructor below throws.
		/// </summary>
		private void VerifyDatabaseStructure()
		{
			Query	MyQuery = QueryFactory.GetQuery();
			// Both values pass through Query.FormatString before being joined into the SQL text.
			string	Sql		= @"UPDATE AV_Servers SET [Version]='" +
				Query.FormatString( AppContext.ApplicationVersion.ToString() ) +
				"' WHERE ServerName='" + Query.FormatString( MachineInfo.GetName() ) + "'";

			MyQuery.Execute( Sql );

			Sql = @"SELECT * FROM AV_DatabaseVersion";

			IDataReader rsqlData = MyQuery.GetReader( Sql );
			string		sDbVersion	= string.Empty;

			if ( rsqlData.Read() )
			{
				sDbVersion = rsqlData["Version"].ToString();
			}

			rsqlData.Close();

			// With no version row, the method warns and leaves m_isDbUpToDate unchanged, so no
			// table changes run.
			if ( sDbVersion.Length == 0 )
			{
				WriteEvent( "Cannot found the version of database",
					System.Diagnostics.EventLogEntryType.Warning );
				return;
			}

			Version ApplicationVersion	= AppContext.ApplicationVersion;
			Version DatabaseVersion		= new Version( sDbVersion );

			if ( ApplicationVersion.CompareTo( DatabaseVersion ) == 0 )
			{
				m_isDbUpToDate = true;
			}
			else
			{
				bool bUpgradable = ( ApplicationVersion.Major == DatabaseVersion.Major );
				bool bMinor = ( ApplicationVersion.Minor == DatabaseVersion.Minor );
				bool bBuild = ( ApplicationVersion.Build == DatabaseVersion.Build );
				bool bRevision = ( ApplicationVersion.Revision == DatabaseVersion.Revision );

				m_isDbUpToDate = ( bUpgradable && bMinor && bBuild );

				if ( !m_isDbUpToDate )
				{
					WriteEvent( "The database must be upgraded, please start the updater",
						System.Diagnostics.EventLogEntryType.Warning );
				}

				// Runs whenever the versions differ in any part, whether or not they count as up
				// to date, so column changes apply on any version mismatch.
				UpdateStructTable_Servers();
				UpdateStructTable_Surveys();
			}
		}

		private void UpdateStructTable_Servers()
		{
			TableUpdater tblServer = new TableUpdater( "AV_Servers" );

			// Size 255 replaces the 50 in the Text type name, giving TEXT(255) or nvarchar(255).
			tblServer.AddField( new FieldUpdater( "GUID", FieldUpdater.eFieldType.Text,
				255, string.Empty ) );
			tblServer.AddField( new FieldUpdater( "ServerType", FieldUpdater.eFieldType.Long, 0 ) );
			tblServer.AddField( new FieldUpdater( "Description", FieldUpdater.eFieldType.Memo, string.Empty ) );
			tblServer.AddField( new FieldUpdater( "ServerReferenceId", FieldUpdater.eFieldType.Long, 1 ) );

			tblServer.AddField( new FieldUpdater( "SyvonixVistaServerMode", FieldUpdater.eFieldType.Long, 1 ) );
			tblServer.AddField( new FieldUpdater( "SyvonixVistaServerPort", FieldUpdater.eFieldType.Long, 0 ) );
			tblServer.AddField( new FieldUpdater( "SyvonixVistaServerTimeout", FieldUpdater.eFieldType.Long, 0 ) );

			tblServer.AddField( new FieldUpdater( "AVTasksManagerMode", FieldUpdater.eFieldType.Long, 1 ) );
			tblServer.AddField( new FieldUpdater( "AVTasksManagerPort", FieldUpdater.eFieldType.Long, 0 ) );

			tblServer.AddField( new FieldUpdater( "SyvonixVistaManagerPort", FieldUpdater.eFieldType.Long, 0 ) );

			tblServer.AddField( new FieldUpdater( "SyvonixVistaWebSiteMode", FieldUpdater.eFieldType.Long, 1 ) );
			tblServer.AddField( new FieldUpdater( "DisableSurveyBrowsing", FieldUpdater.eFieldType.Boolean, false ) );

			// Appends the shared audit columns after the table's own fields, so they are added in
			// the same Update pass.
			tblServer.AddDBObjectFields();

			tblServer.Update();
		}

		private void UpdateStructTable_Surveys()
		{
			TableUpdater tblSurvey = new TableUpdater( "AV_Surveys" );

			// Queued drops run only after all additions and default updates in Update.
			tblSurvey.RemoveField( "IsZoomAccess" );
			tblSurvey.RemoveField( "ZoomLink" );

			tblSurvey.RemoveField( "UseShortcutInTree" );
			tblSurvey.RemoveField( "UseShortcutInTable" );

			tblSurvey.AddField( new FieldUpdater( "CaptionInTree", FieldUpdater.eFieldType.Long, 0 ) );
			tblSurvey.AddField( new FieldUpdater( "CaptionInProfile", FieldUpdater.eFieldType.Long, 0 ) );

			tblSurvey.AddField( new FieldUpdater( "IsShowDK", FieldUpdater.eFieldType.Boolean, false ) );
			tblSurvey.AddField( new FieldUpdater( "IsShowNA", FieldUpdater.eFieldType.Boolean, false ) );

			tblSurvey.AddField( new FieldUpdater( "DefaultLanguageId", FieldUpdater.eFieldType.Long, 0 ) );

			tblSurvey.AddField( new FieldUpdater( "ServerId", FieldUpdater.eFieldType.Long, 0 ) );

			tblSurvey.AddField( new FieldUpdater( "IsInverted", FieldUpdater.eFieldType.Boolean, false ) );
			tblSurvey.AddField( new FieldUpdater( "IsHierarchy", FieldUpdater.eFieldType.Boolean, false ) );

			tblSurvey.AddDBObjectFields();

			tblSurvey.Update();
		}		

		#endregion

		#region Fresh installation
		private void VerifyFreshInstall()
		{
			// Everything below runs only while the FreshInstall setting converts to true.
			if ( Converter.ToBoolean( m_AppSettings[AppSettings.eKey.FreshInstall] ) == false )
				return;

			WriteEvent( "Update the configuration and permissions after installation",
				System.Diagnostics.EventLogEntryType.Information );

			// *** Check Virtual directory presence
			string sWWWRoot = SyvonixCommon.DbRegistry.ReadKey(
				"Software\\Microsoft\\InetStp\\", "PathWWWRoot" );

			// An empty registry value means no web root, and the dump folder later serves as the
			// virtual directory.
			if ( sWWWRoot.Length != 0 )
			{
				// The web folder counts only if the SyvonixVista folder exists under the web root;
				// otherwise sWWWRoot is emptied and the dump folder is used as the virtual
				// directory below.
				sWWWRoot += @"\SyvonixVista\";
				if ( !Directory.Exists( sWWWRoot ) )
				{
					sWWWRoot = string.Empty;
				}
				else
				{
					m_AppSettings[AppSettings.eKey.VirtualDirectory] = sWWWRoot;
				}
			}

			// *** Install directory
			// * check if directory already exists

			string sInstallDir = m_AppSettings[AppSettings.eKey.InstallDir];

			// This return and the next one skip Save, so FreshInstall stays on and
			// m_isCompleteSetup stays false.
			if ( sInstallDir.Length == 0 )
			{
				WriteEvent( "The install directory key is empty. Please verify the Syvonix.config key: InstallDir",
					System.Diagnostics.EventLogEntryType.Warning );
				return;
			}

			if ( !Directory.Exists( sInstallDir ) )
			{
				WriteEvent( "The install directory was not found. Please verify the Syvonix.config key: InstallDir",
					System.Diagnostics.EventLogEntryType.Warning );
				return;
			}

			// * Check task dump dir presence
			string	sTaskDumpDir	= m_AppSettings[AppSettings.eKey.TasksDumpDir];
			// A configured path that is empty or missing on disk falls back to the application
			// base folder plus a backslash; the result is written back to the settings.
			bool	bPathExist		= false;

			if ( sTaskDumpDir.Length != 0 )
			{
				if ( Directory.Exists( sTaskDumpDir ) )
					bPathExist = true;
			}

			if ( !bPathExist )
			{
				sTaskDumpDir	= AppDomain.CurrentDomain.BaseDirectory + @"\";
				m_AppSettings[AppSettings.eKey.TasksDumpDir] = sTaskDumpDir;
			}

			// *** Check surveys dump dir presence
			string	sSurveysDumpsDir	= m_AppSettings[AppSettings.eKey.SurveysDumpsDir];

			bPathExist = false;
			if ( sSurveysDumpsDir.Length != 0 )
			{
				if ( Directory.Exists( sSurveysDumpsDir ) )
					bPathExist = true;				
			}

			if ( !bPathExist )
			{
				sSurveysDumpsDir	= AppDomain.CurrentDomain.BaseDirectory + @"\";
				m_AppSettings[AppSettings.eKey.SurveysDumpsDir] = sSurveysDumpsDir;
			}

			// Subfolder paths are built by direct concatenation, so a configured TasksDumpDir
			// needs a trailing separator; the fallback path already has one.
			if ( sWWWRoot.Length == 0 )
			{
				m_AppSettings[AppSettings.eKey.VirtualDirectory] = sTaskDumpDir;
				
				// Each folder creation is tried on its own, and any failure is ignored so the
				// later steps still run.
				try
				{
					Directory.CreateDirectory( sTaskDumpDir + @"Logs\" );
				}
				catch { }

				try
				{
					Directory.CreateDirectory( sTaskDumpDir + @"ServerResources\" );
				}
				catch { }
				
				try
				{
					Directory.CreateDirectory( sTaskDumpDir + @"UserResources\" );
				}
				catch { }

				// Points StatPath at Logs\Stats.txt under the task dump folder.
				SyvonixCommon.DbRegistry.WriteKey( "Software\\Sample Vendor\\SyvonixVistaServer\\Settings\\",
					"StatPath", sTaskDumpDir + @"Logs\Stats.txt", RegistryValueKind.String );
			}

			if ( sWWWRoot.Length != 0 )
			{
				// Grants TOTAL rights to IIS_WPG on both the install folder and the SyvonixVista
				// web folder.
				DirectorySecurity.DirectoryPermission.SetPermission(
					sInstallDir, "IIS_WPG", DirectorySecurity.DirectoryPermission.Permission.TOTAL );
				DirectorySecurity.DirectoryPermission.SetPermission(
					sWWWRoot, "IIS_WPG", DirectorySecurity.DirectoryPermission.Permission.TOTAL );
			}

			// FreshInstall is cleared only when the database is current, so the next Verify
			// repeats this setup after an upgrade.
			if ( m_isDbUpToDate )
			{
				m_AppSettings[AppSettings.eKey.FreshInstall] = "0";
			}

			// Saves every setting changed above, including VirtualDirectory and the dump folders.
			m_AppSettings.Save();

			m_isCompleteSetup = true;
			m_hasWebSite = ( sWWWRoot.Length != 0 );		
		}		
		#endregion

		private void WriteEvent( string Message, System.Diagnostics.EventLogEntryType Type )
		{
			this.OnTrace( Message, Type );
		}

		/// <summary>
		/// Gathers column additions and removals for one table, then applies them in order in
		/// Update; SQL text and type names depend on the query provider.
		/// </summary>
		private class TableUpdater
		{
			#region Private members			
			/// <summary>
			/// Maps each eFieldType to the provider's SQL type name; the Text entry holds a 50 that
			/// Update replaces with the field's Size.
			/// </summary>
			private Hashtable m_FieldType		= null;
			private string m_SqlAddFieldFormat	= string.Empty;
			private string m_SqlUpdateFieldFormat = string.Empty;
			private string m_SqlDropFieldFormat = string.Empty;
			private string m_strTableName		= string.Empty;
			private ArrayList m_arrAddFields	= new ArrayList();
			private ArrayList m_arrRemFields	= new ArrayList();
			private Query m_MyQuery				= null;
			#endregion

			#region Constructor
			public TableUpdater( String TableName )
			{
				m_strTableName			= TableName;
				m_MyQuery				= QueryFactory.GetQuery();
				m_FieldType				= new Hashtable();
				m_SqlUpdateFieldFormat	= "UPDATE [" + m_strTableName + "] SET [{0}]={1};";
				m_SqlDropFieldFormat	= "ALTER TABLE [" + m_strTableName + "] DROP COLUMN [{0}];";

				// The OLEDB provider uses ADD COLUMN with LONG, YESNO and MEMO names; any other
				// provider uses ADD with int, bit, ntext and an identity column for AutoIncrement.
				if ( m_MyQuery.Provider == Query.eProvider.OLEDB )
				{
					m_SqlAddFieldFormat = "ALTER TABLE [" + m_strTableName + "] ADD COLUMN {0};";
					m_FieldType.Add( FieldUpdater.eFieldType.Long, "LONG" );
					m_FieldType.Add( FieldUpdater.eFieldType.Double, "DOUBLE" );
					m_FieldType.Add( FieldUpdater.eFieldType.Boolean, "YESNO" );
					m_FieldType.Add( FieldUpdater.eFieldType.Text, "TEXT(50)" );
					m_FieldType.Add( FieldUpdater.eFieldType.Memo, "MEMO" );
					m_FieldType.Add( FieldUpdater.eFieldType.AutoIncrement, "AUTOINCREMENT" );
				}
				else
				{
					m_SqlAddFieldFormat = "ALTER TABLE [" + m_strTableName + "] ADD {0};";
					m_FieldType.Add( FieldUpdater.eFieldType.Long, "int" );
					m_FieldType.Add( FieldUpdater.eFieldType.Double, "float" );
					m_FieldType.Add( FieldUpdater.eFieldType.Boolean, "bit" );
					m_FieldType.Add( FieldUpdater.eFieldType.Text, "nvarchar(50)" );
					m_FieldType.Add( FieldUpdater.eFieldType.Memo, "ntext" );
					m_FieldType.Add( FieldUpdater.eFieldType.AutoIncrement, "int not null identity (1,1)" );
				}
			}
			#endregion
			
			#region Public methods
			public void AddField( FieldUpdater Field )
			{
				m_arrAddFields.Add( Field );
			}

			/// <summary>
			/// Queues the audit columns: dates as Double, defaulting to 0, user ids as Long,
			/// defaulting to 1, and isDeleted as Boolean, defaulting to false.
			/// </summary>
			public void AddDBObjectFields()
			{
				AddField( new FieldUpdater( "CreationDate", FieldUpdater.eFieldType.Double, 0 ) );
				AddField( new FieldUpdater( "UserId", FieldUpdater.eFieldType.Long, 1 ) );
				AddField( new FieldUpdater( "UpdateDate", FieldUpdater.eFieldType.Double, 0 ) );
				AddField( new FieldUpdater( "UpdatedBy", FieldUpdater.eFieldType.Long, 1 ) );
				AddField( new FieldUpdater( "isDeleted", FieldUpdater.eFieldType.Boolean, false ) );
				AddField( new FieldUpdater( "DeletionDate", FieldUpdater.eFieldType.Double, 0 ) );
				AddField( new FieldUpdater( "DeletedBy", FieldUpdater.eFieldType.Long, 1 ) );
				AddField( new FieldUpdater( "CreationDate", FieldUpdater.eFieldType.Double, 0 ) );
			}

			public void RemoveField( string FieldName )
			{
				m_arrRemFields.Add( FieldName );
			}

			/// <summary>
			/// Three passes: add every queued column, write defaults into the columns whose ADD
			/// succeeded, then drop the removed columns.
			/// </summary>
			public void Update()
			{
				ArrayList arrToUpdate = new ArrayList();

				for ( int i=0; i<m_arrAddFields.Count; i++ )
				{
					FieldUpdater fu = (FieldUpdater)m_arrAddFields[i];

					// Only the Text entry contains 50, so for a field of size 255 this yields e.g.
					// [GUID] TEXT(255); other type names pass through unchanged.
					string sFieldDefinition =
						"[" + fu.Name + "] " + m_FieldType[fu.Type].ToString().Replace( "50", fu.Size.ToString() );
					string sSqlCmd = string.Format( m_SqlAddFieldFormat, sFieldDefinition );

					// A column joins the default pass only when Execute reports the ADD statement
					// as succeeded.
					if ( m_MyQuery.Execute( sSqlCmd ) )
					{
						arrToUpdate.Add( fu );
					}
				}

				// Filling the defaults with an UPDATE across the whole table gives existing rows a
				// value in each new column.
				for ( int i=0; i<arrToUpdate.Count; i++ )
				{
					FieldUpdater fu = (FieldUpdater)arrToUpdate[i];

					// Identity columns fill themselves, so no default is written.
					if ( fu.Type == FieldUpdater.eFieldType.AutoIncrement )
						continue;

					string sValue = string.Empty;
					if ( ( fu.Type == FieldUpdater.eFieldType.Memo ) || 
						( fu.Type == FieldUpdater.eFieldType.Text ) )
					{
						sValue = "'" + Query.FormatString( fu.DefaultValue.ToString() ) + "'";
					}
					else if ( fu.Type == FieldUpdater.eFieldType.Boolean )
					{
						// Boolean defaults are turned into SQL text by Query.FormatBoolean.
						sValue = Query.FormatBoolean( fu.DefaultValue );
					}
					else
					{
						// A value formatted with a comma decimal separator, such as 1,5, becomes
						// the SQL literal 1.5.
						sValue = fu.DefaultValue.ToString().Replace( ",", "." ); // Replace the , by .
					}

					string sSqlCmd = string.Format( m_SqlUpdateFieldFormat, fu.Name, sValue );
					m_MyQuery.Execute( sSqlCmd );
				}

				// Drop results are not checked, so naming a column that is already gone has no
				// effect here.
				for ( int i = 0; i < m_arrRemFields.Count; i++ )
				{
					string sSqlCmd = string.Format( m_SqlDropFieldFormat, m_arrRemFields[i] );
					m_MyQuery.Execute( sSqlCmd );
				}
			}
			#endregion
		}

		/// <summary>
		/// Describes one column to add: name, type, size for Text types, and a default that Update
		/// writes into existing rows.
		/// </summary>
		private class FieldUpdater
		{
			public enum eFieldType
			{
				Long,
				Double,
				Boolean,
				Text,
				Memo,
				AutoIncrement
			}

			#region Private members
			private string m_strFieldName	= string.Empty;
			private eFieldType m_nType		= eFieldType.Long;
			private object m_oDefaultValue	= null;
			/// <summary>
			/// 50 matches the placeholder in the Text type names, so a Text field created without a
			/// size stays at length 50.
			/// </summary>
			private int m_nSize				= 50;
			#endregion

			#region Constructors
			public FieldUpdater()
			{
			}

			/// <summary>
			/// This overload keeps the size at 50.
			/// </summary>
			public FieldUpdater( string Name, eFieldType Type, object DefaultValue )
			{
				m_strFieldName = Name;
				m_nType = Type;
				m_oDefaultValue = DefaultValue;
			}

			public FieldUpdater( string Name, eFieldType Type, int Size, object DefaultValue )
			{
				m_strFieldName = Name;
				m_nType = Type;
				m_nSize = Size;
				m_oDefaultValue = DefaultValue;
			}
			#endregion

			#region Public properties
			public string Name
			{
				get { return m_strFieldName; }
				set { m_strFieldName = value; }
			}

			public eFieldType Type
			{
				get { return m_nType; }
				set { m_nType = value; }
			}

			public object DefaultValue
			{
				get { return m_oDefaultValue; }
				set { m_oDefaultValue = value; }
			}

			public int Size
			{
				get { return m_nSize; }
				set { m_nSize = value; }
			}
			#endregion
		}
	}
}
