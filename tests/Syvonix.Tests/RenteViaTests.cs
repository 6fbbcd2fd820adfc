/*
 * Tests three pieces of RenteVia: how DatabaseSettings reads a connection string and builds it
 * back, how SurveysDispatcher assigns surveys to servers, and how the main window connects these
 * to its buttons. Temporary file names serve as catalog or data source, and adding ".missing" to
 * one makes TestConnection fail. The dispatch and window tests share the server and survey rows
 * that CreateServersAndSurveys makes.
 */
using System;
using System.Collections.Generic;
using System.IO;

using RenteVia;
using RenteVia.Util;
using SyvonixCommon;
using SyvonixDAL;
using Xunit;

namespace Syvonix.Tests
{
	public class RenteViaTests
	{
		#region Database settings
		[Fact]
		public void DatabaseSettings_ReadsAndBuildsASqlServerWindowsLogin()
		{
			string sFile = Path.GetTempFileName();
			string sConnection = "Provider=SQLOLEDB.1;Data Source=srv;Initial Catalog=" + sFile + ";Integrated Security=SSPI";
			DatabaseSettings Settings = new DatabaseSettings( "", sConnection );

			Assert.Equal( sFile, Settings.DatabaseName );
			Assert.Equal( "srv", Settings.DatabaseSource );
			Assert.Equal( DatabaseSettings.eSecurityMode.WindowsAuthentication, Settings.SecurityMode );
			Settings.BuildString();
			// Rebuilding an unchanged Windows login gives back the exact input string, with its
			// parts in the same order.
			Assert.Equal( sConnection, Settings.ConnectionString );

			Settings.DatabaseName = sFile + ".missing";
			Settings.BuildString();
			Assert.False( Settings.TestConnection() );
		}

		[Fact]
		public void DatabaseSettings_ReadsTheUserPasswordAndPersistSecurityInfo()
		{
			string sHead = "Provider=SQLOLEDB.1;Data Source=srv;Initial Catalog=" + Path.GetTempFileName() + ";";

			// A Persist Security Info value that is not a boolean counts as saving the password.
			DatabaseSettings Unreadable = new DatabaseSettings( "", sHead + "User ID=sa;Password=pw;Persist Security Info=maybe" );
			Assert.Equal( "sa", Unreadable.UserName );
			Assert.True( Unreadable.IsSavePassword );

			DatabaseSettings Blank = new DatabaseSettings( "", sHead + "User ID=sa;Password=;Persist Security Info=True" );
			Assert.True( Blank.IsBlankPassword );
			// As these asserts show, a value of True in the input leaves IsSavePassword false.
			Assert.False( Blank.IsSavePassword );
			Blank.Password = "pw";
			Blank.BuildString();
			// With saving off, the password is dropped even after being set, and Persist Security
			// Info moves ahead of User ID.
			Assert.Equal( sHead + "Persist Security Info=False;User ID=sa;", Blank.ConnectionString );

			// Only the first equals sign splits a part, so p=w is kept whole.
			DatabaseSettings WithEquals = new DatabaseSettings( "", sHead + "User ID=sa;Password=p=w;Persist Security Info=True" );
			WithEquals.BuildString();
			Assert.Equal( sHead + "Persist Security Info=True;User ID=sa;Password=p=w;", WithEquals.ConnectionString );
		}
		#endregion

		#region Survey dispatch
		private static Query CreateServersAndSurveys()
		{
			// Servers 1 and 3 are in survey mode. The surveys are inserted out of order, all with
			// 0 in the second column.
			return TestDatabase.Create(
				"INSERT INTO AV_Servers (ServerId, SyvonixVistaServerMode) VALUES (1, 1), (2, 0), (3, 1)",
				"INSERT INTO AV_Surveys VALUES (5, 0), (1, 0), (2, 0), (4, 0), (3, 0)" );
		}

		private static string SurveyServers( Query MyQuery )
		{
			return TestDatabase.Scalar( MyQuery,
				"SELECT group_concat(ServerId) FROM (SELECT ServerId FROM AV_Surveys ORDER BY SurveyId)" );
		}

		[Fact]
		public void Dispatch_AlternatesTheSurveysOverTheSurveyServers()
		{
			Query MyQuery = CreateServersAndSurveys();
			List<int> arrProgress = new List<int>();
			SurveysDispatcher Dispatcher = new SurveysDispatcher();
			Dispatcher.OnProgress += delegate( int Percent ) { arrProgress.Add( Percent ); };

			Dispatcher.Dispatch();

			// Ordered by survey id, surveys 1 to 5 alternate between servers 1 and 3, whatever
			// order they were inserted in.
			Assert.Equal( "1,3,1,3,1", SurveyServers( MyQuery ) );
			// There is one step per survey: 100 divided by five surveys gives 20 each.
			Assert.Equal( new[] { 20, 40, 60, 80, 100 }, arrProgress );
		}

		[Fact]
		public void Dispatch_WithoutSurveyServerChangesNothing()
		{
			Query MyQuery = CreateServersAndSurveys();
			MyQuery.Execute( "UPDATE AV_Servers SET SyvonixVistaServerMode=0" );

			new SurveysDispatcher().Dispatch();

			// With no survey-mode server, every survey keeps 0.
			Assert.Equal( "0,0,0,0,0", SurveyServers( MyQuery ) );
		}
		#endregion

		#region Main window
		[Fact]
		public void Window_ShowsTheCommandLinePaths()
		{
			using ( SyvonixVistaConfig Window = new SyvonixVistaConfig() )
			{
				Window.CtrlPath = "C:\\ctrl";
				Window.QesPath = "/qes";
				Window.SyvonixVistaPath = "/web";
				// Setting the properties alone leaves the boxes empty; this call copies the paths
				// into them.
				Window.InitFormWithCommandLine();

				Assert.Equal( "C:\\ctrl", Window.m_txtCtrlPath.Text );
				Assert.Equal( "/qes", Window.m_txtQesPath.Text );
				Assert.Equal( "/web", Window.m_txtSyvonixVistaPath.Text );
			}
		}

		[Fact]
		public void Window_TestsSavesAndDispatchesOnTheApplicationDatabase()
		{
			Query MyQuery = CreateServersAndSurveys();
			string sOther = Path.GetTempFileName();
			using ( SyvonixVistaConfig Window = new SyvonixVistaConfig() )
			{
				// PerformClick raises Click only on a button that can be selected, which needs the
				// form to be shown.
				Window.Show();
				// The constructor loaded the application's connection string, which here points to
				// the test database.
				Assert.Equal( new DatabaseSettings( "", MyQuery.ConnectionString ).DatabaseSource, Window.m_txtDataSource.Text );

				Window.m_btnTest.PerformClick();
				Assert.Equal( "The connection works.", Window.m_lblStatus.Text );

				Window.m_btnDispatch.PerformClick();
				Assert.Equal( 100, Window.m_prgDispatch.Value );
				Assert.Equal( "1,3,1,3,1", SurveyServers( MyQuery ) );

				Window.m_txtDataSource.Text = sOther + ".missing";
				Window.m_btnTest.PerformClick();
				Assert.Equal( "The connection fails.", Window.m_lblStatus.Text );

				Window.m_txtDataSource.Text = sOther;
				Window.m_btnSave.PerformClick();
			}
			AppSettings.GetInstance().Reload();
			// A query made from the saved settings opens the file that was typed as data source.
			Assert.True( QueryFactory.GetQuery().Execute( "CREATE TABLE Saved (Id LONG)" ) );
			Assert.Equal( sOther, new DatabaseSettings( "", AppSettings.GetInstance()[AppSettings.eKey.ConnectionString] ).DatabaseSource );
		}
		#endregion
	}
}
