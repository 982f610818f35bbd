using System;
using System.Diagnostics;
using System.Reflection;
using Everwood.Templates;

namespace BranoMex.Everwood
{
    /// <summary>
    /// What an IDE plug-in offers the shared code. The IDE's own class is created once at start;
    /// its constructor makes it the Instance.
    /// </summary>
    public abstract class IdeServices
    {
        private const string ToolboxKey = @"SOFTWARE\BranoMex\Everwood\Toolbox\{0}";

        protected static IdeServices fInstance;

        protected IdeServices()
        {
            fInstance = this;
        }

        public static IdeServices Instance
        {
            get { return fInstance; }
        }

        public abstract string IdeName { get; }
        public abstract string IdeNameEx { get; }
        public abstract int IdeVersion { get; }

        public abstract bool OpenProjectOrSolutionFromFolder(string folder);
        public abstract void InstallAssemblyIntoPalette(Assembly assembly, string tabName, Action<string> onShowMessage);

        /// <summary>
        /// Called once the IDE has started: the IDE's own set-up, then the update check of the
        /// licensing library.
        /// </summary>
        public void Initialized()
        {
            InitializeIdeServices();
            Licensing.UpdateChecker.Check();
        }

        public virtual void InitializeIdeServices()
        {
        }

        /// <summary>
        /// Installs the component assemblies registered for this IDE under HKLM
        /// SOFTWARE\BranoMex\Everwood\Toolbox\&lt;IdeNameEx&gt; (value name = palette tab, value =
        /// assembly path) when the IDE hosts .NET components.
        /// </summary>
        public void InitializeAddinManager()
        {
            if (!IdeSupportsDotNet)
                return;
            var assemblies = new RegistryService().ReadRegistryKeyValues<string>(String.Format(ToolboxKey, IdeNameEx));
            foreach (var entry in assemblies)
                InstallAssemblyIntoPalette(Assembly.LoadFrom(entry.Value), entry.Key, message => Trace.WriteLine(message));
        }

        /// <summary>
        /// Modal when asked from the menu; modeless at start-up, so the IDE goes on loading.
        /// </summary>
        public void ShowWelcomeForm(bool modal)
        {
            var form = new WelcomeForm(this);
            if (modal)
                using (form)
                    form.ShowDialog();
            else
                form.Show();
        }

        public virtual bool IdeSupportsDotNet { get { return false; } }
        public virtual bool IdeSupportsVisualCSharp { get { return false; } }
        public virtual bool IdeSupportsVisualBasic { get { return false; } }
        public virtual bool IdeSupportsDelphiWin32 { get { return false; } }
        public virtual bool IdeSupportsDelphiWin64 { get { return false; } }
        public virtual bool IdeSupportsDelphiMac { get { return false; } }
        public virtual bool IdeSupportsDelphiLinux { get { return false; } }
        public virtual bool IdeSupportsCppBuilderWin32 { get { return false; } }
        public virtual bool IdeSupportsJava { get { return false; } }
        public virtual bool IdeSupportsCocoa { get { return false; } }
        public virtual bool IdeSupportsIsland { get { return false; } }
        public virtual bool IdeSupportsElements { get { return false; } }
        public virtual bool IdeSupportsOxygene { get { return false; } }
        public virtual bool IdeSupportsOxygeneEchoes { get { return false; } }
        public virtual bool IdeSupportsOxygeneCooper { get { return false; } }
        public virtual bool IdeSupportsOxygeneNougat { get { return false; } }
        public virtual bool IdeSupportsOxygeneIsland { get { return false; } }
        public virtual bool IdeSupportsHydrogene { get { return false; } }
        public virtual bool IdeSupportsHydrogeneEchoes { get { return false; } }
        public virtual bool IdeSupportsHydrogeneCooper { get { return false; } }
        public virtual bool IdeSupportsHydrogeneNougat { get { return false; } }
        public virtual bool IdeSupportsHydrogeneIsland { get { return false; } }
        public virtual bool IdeSupportsSilver { get { return false; } }
        public virtual bool IdeSupportsSilverEchoes { get { return false; } }
        public virtual bool IdeSupportsSilverCooper { get { return false; } }
        public virtual bool IdeSupportsSilverNougat { get { return false; } }
        public virtual bool IdeSupportsSilverIsland { get { return false; } }
    }
}
