/*
 * Fixed English messages for refresh progress and a failed check of licensed downloads.
 */
namespace Licensing {
	internal static class Resources2
	{
		public const string ProductManagerRefreshing = "Checking for updates and refreshing your licenses...";
		public const string UpdateCheckedFailedForLicensed = "Your licensed downloads could not be checked. Please sign in again.";
	}
}
