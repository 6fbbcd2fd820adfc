/*
 * Tests CompleteSetup.Verify, which compares the database version with the application version
 * and, on a fresh installation, prepares folders and settings. Each test builds a test database
 * through TestDatabase.Create and writes the settings and the web-root registry value with
 * SetFreshInstall. It then calls Verify on a setup from NewSetup and checks its flags, the
 * database, the settings and the traced messages. Traces go into m_arrTraces as "Type: Message",
 * so warnings are compared as whole strings and an empty list means nothing was traced.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CompleteSetup;
using SyvonixCommon;
using SyvonixDAL;
using Xunit;
using AppContext = SyvonixCommon.AppContext;

namespace Syvonix.Tests
{
	public class CompleteSetupTests
	{
		/// <summary>
		/// Each test gets a new list, because xUnit creates a new instance of the class for every
		/// test.
		/// </summary>
		private List<string> m_arrTraces = new List<string>();

		/// <summary>
		/// A new CompleteSetup, as GetInstance makes it the first time, with its traces kept.
		/// </summary>
		private ICompleteSetup NewSetup()
		{
			// Passing true lets Activator call the non-public constructor, so each test gets a new
			// setup instead of reusing one.
			ICompleteSetup Setup = (ICompleteSetup)Activator.CreateInstance( typeof( CompleteSetup.CompleteSetup ), true );
			Setup.OnTrace += delegate( string Message, System.Diagnostics.EventLogEntryType Type )
			{
				m_arrTraces.Add( Type + ": " + Message );
			};
			return Setup;
		}

		private static string VersionRow( Version DatabaseVersion )
		{
			// Version prints only the parts it was given, joined by dots, so new Version(3, 0) is
			// stored as 3.0 and a four-part version as four numbers.
			return "INSERT INTO AV_DatabaseVersion VALUES('" + DatabaseVersion + "')";
		}

		/// <summary>
		/// The settings are saved before the setup reads them. An empty WebRoot is what the tests
		/// use to take the path without a web root.
		/// </summary>
		private static void SetFreshInstall( string FreshInstall, string InstallDir, string TasksDumpDir, string WebRoot )
		{
			AppSettings Settings = AppSettings.GetInstance();
			Settings[AppSettings.eKey.FreshInstall] = FreshInstall;
			Settings[AppSettings.eKey.InstallDir] = InstallDir;
			Settings[AppSettings.eKey.TasksDumpDir] = TasksDumpDir;
			Settings.Save();
			DbRegistry.WriteKey( "Software\\Microsoft\\InetStp\\", "PathWWWRoot", WebRoot, Microsoft.Win32.RegistryValueKind.String );
		}

		private static string NewFolder()
		{
			// The trailing slash lets tests append folder names directly, as in sDumpDir + "Logs".
			string sFolder = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() ) + "/";
			Directory.CreateDirectory( sFolder );
			return sFolder;
		}

		#region Database structure
		[Fact]
		public void Verify_UpgradesADatabaseOneRevisionBehind()
		{
			Version App = AppContext.ApplicationVersion;
			// This needs an application revision of at least 1, because Version rejects a negative
			// part. The two added columns are ones the upgrade is expected to remove.
			Query MyQuery = TestDatabase.Create(
				VersionRow( new Version( App.Major, App.Minor, App.Build, App.Revision - 1 ) ),
				"INSERT INTO AV_Servers (ServerId, ServerName) VALUES (1, '" + MachineInfo.GetName() + "')",
				"INSERT INTO AV_Surveys (SurveyId) VALUES (1)",
				"ALTER TABLE AV_Surveys ADD IsZoomAccess YESNO",
				"ALTER TABLE AV_Surveys ADD UseShortcutInTree YESNO" );
			SetFreshInstall( "0", "", "", "" );

			ICompleteSetup Setup = NewSetup();
			Setup.Verify();

			Assert.True( Setup.IsDatabaseUpdated );
			Assert.Equal( App.ToString(), TestDatabase.Scalar( MyQuery, "SELECT Version FROM AV_Servers" ) );
			// GUID comes out empty, so the three joined values read as nothing, 1 and 0.
			Assert.Equal( "|1|0", TestDatabase.Scalar( MyQuery,
				"SELECT GUID || '|' || ServerReferenceId || '|' || DisableSurveyBrowsing FROM AV_Servers" ) );
			Assert.Equal( "False", TestDatabase.Scalar( MyQuery, "SELECT IsHierarchy FROM AV_Surveys" ) );
			// Execute returns false here because the upgrade removed the column.
			Assert.False( MyQuery.Execute( "SELECT IsZoomAccess FROM AV_Surveys" ) );
			Assert.False( MyQuery.Execute( "SELECT UseShortcutInTree FROM AV_Surveys" ) );
			Assert.Empty( m_arrTraces );
		}

		[Fact]
		public void Verify_WarnsWhenTheMajorVersionDiffers()
		{
			// For an application major version of 2 this stores 3.0, which Verify must refuse to
			// upgrade.
			TestDatabase.Create( VersionRow( new Version( AppContext.ApplicationVersion.Major + 1, 0 ) ) );
			SetFreshInstall( "0", "", "", "" );

			ICompleteSetup Setup = NewSetup();
			Setup.Verify();

			Assert.False( Setup.IsDatabaseUpdated );
			Assert.Equal( new[] { "Warning: The database must be upgraded, please start the updater" }, m_arrTraces );
		}

		[Fact]
		public void Verify_WithoutVersionRowWarnsAndAddsNoColumn()
		{
			Query MyQuery = TestDatabase.Create();
			SetFreshInstall( "0", "", "", "" );

			ICompleteSetup Setup = NewSetup();
			Setup.Verify();

			Assert.False( Setup.IsDatabaseUpdated );
			Assert.Equal( new[] { "Warning: Cannot found the version of database" }, m_arrTraces );
			// The GUID column is missing, which shows that no upgrade step ran.
			Assert.False( MyQuery.Execute( "SELECT GUID FROM AV_Servers" ) );
		}
		#endregion

		#region Fresh installation
		[Fact]
		public void Verify_FreshInstallWithoutWebRootMakesTheFoldersAndClearsFreshInstall()
		{
			string sDumpDir = NewFolder();
			TestDatabase.Create( VersionRow( AppContext.ApplicationVersion ) );
			// The same folder serves as both install and dump directory, and with the empty web
			// root Verify uses it as the virtual directory.
			SetFreshInstall( "1", sDumpDir, sDumpDir, "" );

			ICompleteSetup Setup = NewSetup();
			Setup.Verify();

			Assert.True( Setup.IsCompleteSetup );
			Assert.True( Directory.Exists( sDumpDir + "Logs" ) );
			Assert.True( Directory.Exists( sDumpDir + "ServerResources" ) );
			Assert.True( Directory.Exists( sDumpDir + "UserResources" ) );
			Assert.Equal( sDumpDir + "Logs\\Stats.txt",
				DbRegistry.ReadKey( "Software\\Sample Vendor\\SyvonixVistaServer\\Settings\\", "StatPath" ) );

			// Reload rereads the saved file, so the asserts see what Verify stored rather than
			// values held in memory.
			AppSettings.GetInstance().Reload();
			Assert.Equal( sDumpDir, AppSettings.GetInstance()[AppSettings.eKey.VirtualDirectory] );
			Assert.Equal( "0", AppSettings.GetInstance()[AppSettings.eKey.FreshInstall] );
		}

		[Fact]
		public void Verify_FreshInstallWithWebRootGrantsTheRights()
		{
			string sWebRoot = NewFolder();
			Directory.CreateDirectory( sWebRoot + "SyvonixVista" );
			TestDatabase.Create( VersionRow( AppContext.ApplicationVersion ) );
			SetFreshInstall( "1", NewFolder(), "", sWebRoot );

			ICompleteSetup Setup = NewSetup();
			Setup.Verify();
			// Clears the fresh-install flag and the web-root value again for the tests that
			// follow.
			SetFreshInstall( "0", "", "", "" );

			Assert.True( Setup.IsCompleteSetup );
			// The expected value is the web root followed by the folder name between backslashes,
			// exactly as the strings are concatenated.
			Assert.Equal( sWebRoot + "\\SyvonixVista\\", AppSettings.GetInstance()[AppSettings.eKey.VirtualDirectory] );
			Assert.Equal( Mono.Unix.FileAccessPermissions.AllPermissions,
				new Mono.Unix.UnixDirectoryInfo( sWebRoot + "SyvonixVista" ).FileAccessPermissions );
		}

		[Fact]
		public void Verify_FreshInstallWithoutInstallFolderWarnsAndStaysIncomplete()
		{
			TestDatabase.Create( VersionRow( AppContext.ApplicationVersion ) );
			SetFreshInstall( "1", "/no/such/folder", "", "" );

			ICompleteSetup Setup = NewSetup();
			Setup.Verify();

			Assert.False( Setup.IsCompleteSetup );
			Assert.Contains( "Warning: The install directory was not found. Please verify the Syvonix.config key: InstallDir", m_arrTraces );
		}
		#endregion
	}
}
