/*
 * Gives ProjectWizard one static StorageService shared by all its uses.
 */
namespace BranoMex.Everwood.RadStudio.Wizard
{
	using global::Everwood.Templates;

	sealed partial class ProjectWizard
	{
		private static readonly IStorageService fStorageService = new StorageService();
	}
}
