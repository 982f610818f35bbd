using System;

namespace Licensing {
	internal static class PlatformInfo
	{
		public static PlatformID GetPlatform()
		{
			return Environment.OSVersion.Platform;
		}
	}

	/// <summary>
	/// Shell folder ids (CSIDL values).
	/// </summary>
	internal enum KnownFolders
	{
		Personal = 5,
	}

	internal static class FolderLocator
	{
		/// <summary>
		/// The folder's path; the 0x8000 flag of aCode creates it when missing.
		/// </summary>
		public static string GetFolderPath(ResultCode aCode, KnownFolders aFolder)
		{
			return Environment.GetFolderPath((Environment.SpecialFolder)aFolder, (((int)aCode & 0x8000) != 0) ? Environment.SpecialFolderOption.Create : Environment.SpecialFolderOption.None);
		}
	}
}
