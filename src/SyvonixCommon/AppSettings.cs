using System;
using System.Collections;
using System.IO;
using System.Xml.Linq;

namespace SyvonixCommon
{
	/// <summary>
	/// The application's settings, kept in the Syvonix.config file of the application's folder
	/// as one element per key; one shared instance is reached through GetInstance.
	/// </summary>
	public class AppSettings
	{
		public enum eKey
		{
			ConnectionString,
			FreshInstall,
			VirtualDirectory,
			InstallDir,
			TasksDumpDir,
			SurveysDumpsDir
		}

		#region Private fields
		private Hashtable				m_Values		= new Hashtable();
		private static AppSettings		s_Instance		= null;
		#endregion

		public static AppSettings GetInstance()
		{
			if ( s_Instance == null )
			{
				s_Instance = new AppSettings();
				s_Instance.Reload();
			}
			return s_Instance;
		}

		private AppSettings()
		{
		}

		/// <summary>
		/// The full path of Syvonix.config.
		/// </summary>
		private static string FilePath
		{
			get { return Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Syvonix.config" ); }
		}

		/// <summary>
		/// A key that is not set reads as an empty string.
		/// </summary>
		public string this[eKey Key]
		{
			get { return m_Values.ContainsKey( Key ) ? (string)m_Values[Key] : string.Empty; }
			set { m_Values[Key] = value; }
		}

		/// <summary>
		/// Reads Syvonix.config again; a missing file leaves every key empty.
		/// </summary>
		public void Reload()
		{
			m_Values.Clear();
			if ( !File.Exists( FilePath ) )
				return;

			foreach ( XElement Element in XDocument.Load( FilePath ).Root.Elements() )
			{
				if ( Enum.IsDefined( typeof( eKey ), Element.Name.LocalName ) )
				{
					m_Values[Enum.Parse( typeof( eKey ), Element.Name.LocalName )] = Element.Value;
				}
			}
		}

		public void Save()
		{
			XElement Root = new XElement( "Syvonix" );
			foreach ( eKey Key in Enum.GetValues( typeof( eKey ) ) )
			{
				Root.Add( new XElement( Key.ToString(), this[Key] ) );
			}
			Root.Save( FilePath );
		}
	}
}
