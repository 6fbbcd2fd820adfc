using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

using SyvonixCommon;

namespace SyvonixDAL
{
	/// <summary>
	/// Runs SQL statements on an OLE DB connection string; each call opens its own connection.
	/// </summary>
	public class Query
	{
		public enum eProvider
		{
			OLEDB,
			SQLServer
		}

		#region Private fields
		private string		m_strConnectionString	= string.Empty;
		private eProvider	m_nProvider				= eProvider.OLEDB;
		#endregion

		#region Properties
		public string ConnectionString
		{
			get { return m_strConnectionString; }
			set { m_strConnectionString = value; }
		}

		public eProvider Provider
		{
			get { return m_nProvider; }
		}
		#endregion

		/// <summary>
		/// Opens the connection string to check it. On success the string is kept, with the
		/// provider that its Provider key names, and true is returned.
		/// </summary>
		public bool Init( string ConnectionString )
		{
			try
			{
				using ( OleDbConnection cnDB = new OleDbConnection( ConnectionString ) )
				{
					cnDB.Open();
					m_nProvider = cnDB.Provider.ToUpper().StartsWith( "SQLOLEDB" ) ?
						eProvider.SQLServer : eProvider.OLEDB;
				}
			}
			catch
			{
				return false;
			}
			m_strConnectionString = ConnectionString;
			return true;
		}

		/// <summary>
		/// The connection closes with the reader.
		/// </summary>
		public IDataReader GetReader( string Sql )
		{
			OleDbConnection cnDB = new OleDbConnection( m_strConnectionString );
			cnDB.Open();
			IDbCommand Command = cnDB.CreateCommand();
			Command.CommandText = Sql;
			return Command.ExecuteReader( CommandBehavior.CloseConnection );
		}

		/// <summary>
		/// Returns false when the statement fails.
		/// </summary>
		public bool Execute( string Sql )
		{
			QueryTransaction Single = new QueryTransaction();
			Single.Add( Sql );
			return Execute( Single );
		}

		/// <summary>
		/// Runs every statement in one transaction; when one fails, none is kept and false is
		/// returned.
		/// </summary>
		public bool Execute( QueryTransaction Transaction )
		{
			try
			{
				using ( OleDbConnection cnDB = new OleDbConnection( m_strConnectionString ) )
				{
					cnDB.Open();
					using ( IDbTransaction Trans = cnDB.BeginTransaction() )
					{
						foreach ( string Sql in Transaction )
						{
							IDbCommand Command = cnDB.CreateCommand();
							Command.Transaction = Trans;
							Command.CommandText = Sql;
							Command.ExecuteNonQuery();
						}
						Trans.Commit();
					}
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Doubles the single quotes, for a value written between quotes.
		/// </summary>
		public static string FormatString( string Value )
		{
			return Value.Replace( "'", "''" );
		}

		public static string FormatBoolean( object Value )
		{
			return Convert.ToBoolean( Value ) ? "1" : "0";
		}
	}

	/// <summary>
	/// The statements that Query.Execute runs in one transaction, in the order they are added.
	/// </summary>
	public class QueryTransaction : List<string>
	{
	}

	public class QueryFactory
	{
		/// <summary>
		/// A query on the application's connection string.
		/// </summary>
		public static Query GetQuery()
		{
			Query MyQuery = new Query();
			MyQuery.Init( AppSettings.GetInstance()[AppSettings.eKey.ConnectionString] );
			return MyQuery;
		}
	}
}
