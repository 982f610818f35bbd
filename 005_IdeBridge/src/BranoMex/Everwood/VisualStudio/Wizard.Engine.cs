using Everwood.Templates;

namespace BranoMex.Everwood.VisualStudio {
	public partial class Wizard {
		// The engine is created by RunStarted; the registry service reads the template folders
		// registered for the running IDE.
		private IWizardEngine fWizardEngine;
		private readonly IRegistryService fRegistryService = new RegistryService();
	}
}
