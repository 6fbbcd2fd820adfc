using System;
using System.Collections.Generic;
using System.Data;

using SyvonixDAL;

namespace SyvonixExchange
{
	/// <summary>
	/// How a server component is loaded; the values are those of the AV_Servers mode columns.
	/// </summary>
	public enum eComponentLoadingMode
	{
		NONE = 0,
		SURVEY = 1
	}

	/// <summary>
	/// A component that a server runs, such as its SyvonixVista server.
	/// </summary>
	public interface IServerComponent
	{
		eComponentLoadingMode LoadingMode { get; }
	}

	/// <summary>
	/// A server of the platform, as a row of AV_Servers.
	/// </summary>
	public interface IServer
	{
		int Id { get; }
		IServerComponent SyvonixVistaServer { get; }
	}

	/// <summary>
	/// The servers, in ServerId order. Its enumerator supports Reset.
	/// </summary>
	public interface IServerCollection : IEnumerable<IServer>
	{
	}

	public class ServerFactory
	{
		/// <summary>
		/// Reads the servers of AV_Servers from the application's database.
		/// </summary>
		public static IServerCollection GetRootServerCollection()
		{
			ServerCollection Servers = new ServerCollection();
			IDataReader Reader = QueryFactory.GetQuery().GetReader(
				"SELECT ServerId, SyvonixVistaServerMode FROM AV_Servers ORDER BY ServerId" );

			while ( Reader.Read() )
			{
				Servers.Add( new Server( Convert.ToInt32( Reader["ServerId"] ),
					(eComponentLoadingMode)Convert.ToInt32( Reader["SyvonixVistaServerMode"] ) ) );
			}
			Reader.Close();
			return Servers;
		}

		private class ServerCollection : List<IServer>, IServerCollection
		{
		}

		private class Server : IServer
		{
			private int					m_nId;
			private IServerComponent	m_SyvonixVistaServer;

			public Server( int Id, eComponentLoadingMode LoadingMode )
			{
				m_nId = Id;
				m_SyvonixVistaServer = new ServerComponent( LoadingMode );
			}

			public int Id
			{
				get { return m_nId; }
			}

			public IServerComponent SyvonixVistaServer
			{
				get { return m_SyvonixVistaServer; }
			}
		}

		private class ServerComponent : IServerComponent
		{
			private eComponentLoadingMode	m_nLoadingMode;

			public ServerComponent( eComponentLoadingMode LoadingMode )
			{
				m_nLoadingMode = LoadingMode;
			}

			public eComponentLoadingMode LoadingMode
			{
				get { return m_nLoadingMode; }
			}
		}
	}
}
