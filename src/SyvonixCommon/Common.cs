using System;
using System.Diagnostics;

using Microsoft.Win32;

namespace SyvonixCommon
{
	/// <summary>
	/// Receives the messages that a Syvonix component traces.
	/// </summary>
	public delegate void TraceHandler( string Message, EventLogEntryType Type );

	/// <summary>
	/// Receives the progress of a long task, in percent.
	/// </summary>
	public delegate void Progress( int Percent );

	public class Converter
	{
		/// <summary>
		/// Reads "1", "0", "true" or "false" in any case; any other value throws a FormatException.
		/// </summary>
		public static bool ToBoolean( string Value )
		{
			if ( Value == "1" )
				return true;
			if ( Value == "0" )
				return false;
			return bool.Parse( Value );
		}
	}

	public class MachineInfo
	{
		public static string GetName()
		{
			return Environment.MachineName;
		}
	}

	/// <summary>
	/// Reads and writes the values of this machine's LocalMachine registry keys.
	/// </summary>
	public class DbRegistry
	{
		/// <summary>
		/// Returns an empty string when the key or the value is missing.
		/// </summary>
		public static string ReadKey( string KeyPath, string Name )
		{
			using ( RegistryKey Key = Registry.LocalMachine.OpenSubKey( KeyPath ) )
			{
				object Value = ( Key == null ) ? null : Key.GetValue( Name );
				return ( Value == null ) ? string.Empty : Value.ToString();
			}
		}

		/// <summary>
		/// Creates the key when it is missing.
		/// </summary>
		public static void WriteKey( string KeyPath, string Name, object Value, RegistryValueKind Kind )
		{
			using ( RegistryKey Key = Registry.LocalMachine.CreateSubKey( KeyPath ) )
			{
				Key.SetValue( Name, Value, Kind );
			}
		}
	}
}
