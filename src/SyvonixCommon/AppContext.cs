using System;

namespace SyvonixCommon
{
	/// <summary>
	/// What the running Syvonix application knows of itself.
	/// </summary>
	public class AppContext
	{
		/// <summary>
		/// Loads the context of a Syvonix program: its settings are read from Syvonix.config.
		/// Every program shares the same settings, so the name and the flag change nothing here.
		/// </summary>
		public static void LoadDefaultContext( string ApplicationName, bool IsWebApplication )
		{
			AppSettings.GetInstance().Reload();
		}

		/// <summary>
		/// The version of the Syvonix assemblies.
		/// </summary>
		public static Version ApplicationVersion
		{
			get { return typeof( AppContext ).Assembly.GetName().Version; }
		}
	}
}
