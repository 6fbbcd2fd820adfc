using System;

using SyvonixCommon;

namespace CompleteSetup
{
	/// <summary>
	/// Checks the database and the install after setup.
	/// </summary>
	public interface ICompleteSetup
	{
		/// <summary>
		/// Checks and upgrades the database structure, then ends a fresh installation.
		/// </summary>
		void Verify();

		/// <summary>
		/// True once the fresh-install steps have reached their end.
		/// </summary>
		bool IsCompleteSetup { get; }

		/// <summary>
		/// True when the database version matches the application's up to its build.
		/// </summary>
		bool IsDatabaseUpdated { get; }

		event TraceHandler OnTrace;
	}
}
