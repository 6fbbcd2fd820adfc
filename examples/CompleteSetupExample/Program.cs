using System;

using SyvonixCommon;

namespace CompleteSetupExample
{
	/// <summary>
	/// Runs the checks that follow setup and prints what they find.
	/// </summary>
	class Program
	{
		static void Main()
		{
			SyvonixCommon.AppContext.LoadDefaultContext( "CompleteSetupExample", false );

			CompleteSetup.ICompleteSetup Setup = CompleteSetup.CompleteSetup.GetInstance();
			Setup.OnTrace += delegate( string Message, System.Diagnostics.EventLogEntryType Type )
			{
				Console.WriteLine( Type + ": " + Message );
			};
			Setup.Verify();

			Console.WriteLine( "IsDatabaseUpdated: " + Setup.IsDatabaseUpdated );
			Console.WriteLine( "IsCompleteSetup: " + Setup.IsCompleteSetup );
		}
	}
}
