using System;
using System.Windows.Forms;
using BranoMex.Everwood.Live;
using Licensing;
using LicenseDialogs;

namespace BranoMex.Everwood.LicenseManager
{
	/// <summary>
	/// The start of the licence manager program. The engines' DefaultLicenseNeeded loads this
	/// assembly and calls ep; Main opens the login page to download the account's licences.
	/// </summary>
	internal static class ConsoleApp
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			ep("BranoMex Software", (int)ModeKind.mkpAny, Guid.Empty, 0, 0, false, DateTime.UtcNow, (int)LicenseDialogAction.Download);
		}

		public static ConfirmResult ep(string aProductName, int aEdition, Guid aGuid, int aMin, int aMaj, bool aBeta, DateTime aBuildDate, int aAction)
		{
			var lStatement = new Statement();
			lStatement.OnLicenseDialogNeeded += (aSender, ea) => LicenseDialog.Show(ea);
			if ((LicenseDialogAction)aAction == LicenseDialogAction.Download)
			{
				lStatement.DownloadLicenseForService(aProductName, (ModeKind)aEdition, aGuid, aMin, aMaj, aBeta, aBuildDate);
				return ConfirmResult.ReCheck;
			}
			License lInfo;
			return lStatement.ConfirmService(aProductName, (ModeKind)aEdition, aGuid, aMin, aMaj, aBeta, aBuildDate, true, out lInfo) == ChoiceKind.No ? ConfirmResult.No : ConfirmResult.ReCheck;
		}
	}
}
