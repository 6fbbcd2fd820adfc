// Stand-in for System.Data.OleDb.OleDbConnection, which Mono does not implement. It reads the
// OLE DB connection string and keeps the database in a SQLite file through Mono.Data.Sqlite: the
// Initial Catalog names the file where there is one, else the Data Source. A file that does
// not exist fails to open.
using System;
using System.Data;
using System.Data.Common;
using System.IO;

using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal class OleDbConnection : DbConnection
	{
		private DbConnectionStringBuilder	m_Builder	= new DbConnectionStringBuilder();
		private SqliteConnection			m_cnSqlite	= null;

		public OleDbConnection( string ConnectionString )
		{
			m_Builder.ConnectionString = ConnectionString;
		}

		private string GetKey( string Key )
		{
			object Value;
			return m_Builder.TryGetValue( Key, out Value ) ? Value.ToString() : string.Empty;
		}

		public override string ConnectionString
		{
			get { return m_Builder.ConnectionString; }
			set { m_Builder.ConnectionString = value; }
		}

		public string Provider { get { return GetKey( "Provider" ); } }
		public override string Database { get { return GetKey( "Initial Catalog" ); } }
		public override string DataSource { get { return GetKey( "Data Source" ); } }
		public override string ServerVersion { get { return m_cnSqlite.ServerVersion; } }

		public override ConnectionState State
		{
			get { return ( m_cnSqlite == null ) ? ConnectionState.Closed : m_cnSqlite.State; }
		}

		public override void Open()
		{
			string sFile = ( Database.Length != 0 ) ? Database : DataSource;
			if ( !File.Exists( sFile ) )
				throw new InvalidOperationException( "The database file was not found: " + sFile );

			m_cnSqlite = new SqliteConnection( "Data Source=" + sFile );
			m_cnSqlite.Open();
		}

		public override void Close()
		{
			if ( m_cnSqlite != null )
				m_cnSqlite.Close();
		}

		public override void ChangeDatabase( string DatabaseName )
		{
			throw new NotSupportedException();
		}

		protected override DbTransaction BeginDbTransaction( IsolationLevel Level )
		{
			return m_cnSqlite.BeginTransaction();
		}

		protected override DbCommand CreateDbCommand()
		{
			return m_cnSqlite.CreateCommand();
		}
	}
}
