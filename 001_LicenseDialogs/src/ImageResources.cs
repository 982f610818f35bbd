// The dialog's pictures. The art is missing: each is a blank PNG placeholder embedded from Resources/.
using System.IO;

namespace LicenseDialogs
{
	internal static class ImageResources
	{
		public static byte[] Header { get { return Load("Header.png"); } }
		public static byte[] TrialLicense64 { get { return Load("TrialLicense64.png"); } }
		public static byte[] BrokenLicense64 { get { return Load("BrokenLicense64.png"); } }

		private static byte[] Load(string aName)
		{
			using (var lStream = typeof(ImageResources).Assembly.GetManifestResourceStream("LicenseDialogs." + aName))
			using (var lResult = new MemoryStream())
			{
				lStream.CopyTo(lResult);
				return lResult.ToArray();
			}
		}
	}
}
