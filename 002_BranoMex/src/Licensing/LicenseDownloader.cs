using System;
using System.Windows;
using System.Windows.Interop;
using BranoMex.Everwood.Live;

namespace Licensing {
	public static class LicenseDownloader
	{
		/// <summary>
		/// Shows a licensing window over the host IDE's window (Live.HostHWND): modal when asked, else
		/// linked to its owner.
		/// </summary>
		public static void ShowLicenseWindow(Window aWindow, bool aModal)
		{
			new WindowInteropHelper(aWindow).Owner = Live.HostHWND;
			if (aModal)
				aWindow.ShowDialog();
			else
				aWindow.ShowLinked();
		}
	}
}
