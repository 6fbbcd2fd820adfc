// Stand-in for the DirectorySecurity library, which grants a Windows account its rights on a
// folder. Mono has no Windows ACLs and this machine no such account: TOTAL gives every user
// read, write and execute on the folder, through Mono.Unix.
using Mono.Unix;

namespace DirectorySecurity
{
	public class DirectoryPermission
	{
		public enum Permission
		{
			TOTAL
		}

		public static void SetPermission( string Path, string Account, Permission Rights )
		{
			new UnixDirectoryInfo( Path.Replace( '\\', '/' ) ).FileAccessPermissions =
				FileAccessPermissions.AllPermissions;
		}
	}
}
