using System;

namespace Licensing {
	/// <summary>
	/// A network licence as the licence server signs it: key=value lines naming the product, its
	/// platform and the end date (yyyy-MM-dd).
	/// </summary>
	internal class LicenseData
	{
		public string eq;
		public string er;
		public DateTime et = DateTime.MinValue;

		public LicenseData(string aPayload)
		{
			foreach (var lLine in aPayload.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				var lItems = lLine.Split(new[] { '=' }, 2);
				if (lItems.Length != 2)
					continue;
				switch (lItems[0])
				{
					case "ProductName": eq = lItems[1]; break;
					case "Platform": er = lItems[1]; break;
					case "EndDate": et = LicenseSigner.TryParseDate(lItems[1]); break;
				}
			}
		}
	}
}
