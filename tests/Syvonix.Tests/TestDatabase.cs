using System;
using System.Data;
using System.IO;

using SyvonixCommon;
using SyvonixDAL;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Syvonix.Tests
{
	/// <summary>
	/// Makes the SQLite files that the tests run on, from src/Database/Syvonix.sql.
	/// </summary>
	static class TestDatabase
	{
		/// <summary>
		/// Makes a database from the schema, runs the statements on it and makes it the
		/// application's database in Syvonix.config.
		/// </summary>
		public static Query Create( params string[] Statements )
		{
			// An empty file is an empty SQLite database.
			string sFile = Path.GetTempFileName();
			Query MyQuery = new Query();
			Assert.True( MyQuery.Init( "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sFile ) );

			QueryTransaction Trans = new QueryTransaction();
			Trans.Add( File.ReadAllText( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Syvonix.sql" ) ) );
			Trans.AddRange( Statements );
			Assert.True( MyQuery.Execute( Trans ) );

			AppSettings.GetInstance()[AppSettings.eKey.ConnectionString] = MyQuery.ConnectionString;
			AppSettings.GetInstance().Save();
			return MyQuery;
		}

		public static string Scalar( Query MyQuery, string Sql )
		{
			IDataReader Reader = MyQuery.GetReader( Sql );
			Assert.True( Reader.Read() );
			string sValue = Reader[0].ToString();
			Reader.Close();
			return sValue;
		}
	}
}
