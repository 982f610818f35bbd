// Stand-in for Visual Studio's template wizard interface (Microsoft.VisualStudio.TemplateWizard),
// which no registry serves. It holds only what the template wizard of 005_IdeBridge uses: the
// interface the IDE calls while it expands a project template, the kind of run it passes, and the
// exception that stops the expansion.
using System;
using System.Collections.Generic;

namespace Microsoft.VisualStudio.TemplateWizard
{
    /// <summary>What the IDE is expanding when it calls the wizard.</summary>
    public enum WizardRunKind
    {
        AsNewProject
    }

    /// <summary>The calls a template wizard gets from the IDE, in this order: RunStarted, then per
    /// project and item the Finished and Opening calls, then RunFinished.</summary>
    public interface IWizard
    {
        void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams);
        void ProjectFinishedGenerating(EnvDTE.Project project);
        void ProjectItemFinishedGenerating(EnvDTE.ProjectItem projectItem);
        bool ShouldAddProjectItem(string filePath);
        void BeforeOpeningFile(EnvDTE.ProjectItem projectItem);
        void RunFinished();
    }

    /// <summary>Thrown by a wizard to stop the IDE from creating the project or item.</summary>
    public class WizardCancelledException : Exception
    {
        public WizardCancelledException() : base("The wizard has been cancelled.") { }
    }
}
