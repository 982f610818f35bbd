using System.Collections.Generic;
using System.IO;
using Everwood.Templates;

namespace BranoMex.Everwood
{
    /// <summary>
    /// The template wizard engine both IDE plug-ins drive: it loads a template definition, shows
    /// its pages in the host window, and gives the project items with the replacements applied.
    /// </summary>
    public interface IWizardEngine
    {
        IDictionary<string, string> TemplateSettings { get; }

        bool LoadWizard(IList<string> definitionFolders);
        void UnloadWizard();
        bool CheckLicense();
        void FinalizeProjectSettings();

        Stream WizardIcon { get; }
        Stream WizardSidebar { get; }
        Stream WizardLogo { get; }
        string WizardTitle { get; }

        bool IsFirstWizardPage { get; }
        bool IsLastWizardPage { get; }
        object GetWizardPage(bool next);

        List<IProjectItem> GenerateProjectItems(string projectCode, IDictionary<string, string> replacements);
        IList<IProjectItem> EnumerateProjectItems(string projectCode, IDictionary<string, string> replacements);
        void GenerateProjectFiles(string projectCode, object project = null);
        IEnumerable<string> GetSubprojectsCodes();
        IEnumerable<string> GetErrorLog();
    }
}
