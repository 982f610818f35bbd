namespace BranoMex.Everwood.VisualStudio {
	/// <summary>
	/// The About box entries of IVsInstalledProduct: product name, version and details.
	/// </summary>
	public partial class Package {
		public int OfficialName(out string pbstrName) {
			pbstrName = "BranoMex Everwood";
			return 0;
		}

		public int ProductID(out string pbstrPID) {
			pbstrPID = typeof(Package).Assembly.GetName().Version.ToString();
			return 0;
		}

		public int ProductDetails(out string pbstrProductDetails) {
			pbstrProductDetails = "Project template wizards, samples and toolbox components for Visual Studio.";
			return 0;
		}
	}
}
