using System.Windows.Forms;

namespace BranoMex.Everwood.UI
{
	internal static class WizardPages
	{
		/// <summary>
		/// Shows this page and hides its sibling pages, the controls of the same type beside it.
		/// </summary>
		public static void WizardPage(this Control aPage)
		{
			if (aPage.Parent != null)
				foreach (Control lSibling in aPage.Parent.Controls)
					if (lSibling != aPage && lSibling.GetType() == aPage.GetType())
						lSibling.Visible = false;
			aPage.Visible = true;
			aPage.BringToFront();
		}
	}
}
