/*
 * One FakeIde object stands in for seven Open Tools API service interfaces, registered through
 * BorlandIDE.AddService. It keeps lists of the wizards added, the projects and files opened and
 * the title messages it receives, and it hands out whatever a test puts in Group as the main
 * project group. FakeProject records each file added to it, together with the parent when one is
 * named.
 */
using System;
using System.Collections.Generic;
using Borland.Studio.ToolsAPI;

namespace Everwood.Tests.Ide
{
    /// <summary>
    /// Plays the IDE's Open Tools API services for the plug-in's code and records what it is asked.
    /// </summary>
    internal sealed class FakeIde : IOTAService, IOTAIdleNotifier, IOTAWizardService, IOTAGalleryCategoryManager,
        IOTAModuleServices, IOTAActionService, IOTAMessageService, IOTAGalleryCategory, IOTAMessageGroup
    {
        /// <summary>
        /// The constructor registers this instance with BorlandIDE, so every test shares it, and
        /// its lists carry over from test to test unless a test clears them.
        /// </summary>
        public static readonly FakeIde Instance = new FakeIde();

        public readonly List<IOTAWizard> Wizards = new List<IOTAWizard>();
        public readonly List<string> OpenedProjects = new List<string>();
        public readonly List<string> OpenedFiles = new List<string>();
        public readonly List<string> Messages = new List<string>();
        public IOTAProjectGroup Group;
        /// <summary>
        /// Idle only counts subscriptions; no handler is kept, so Idle is never raised.
        /// </summary>
        public int IdleHandlers;

        private FakeIde()
        {
            foreach (var service in new[] { typeof(IOTAService), typeof(IOTAIdleNotifier), typeof(IOTAWizardService), typeof(IOTAGalleryCategoryManager),
                typeof(IOTAModuleServices), typeof(IOTAActionService), typeof(IOTAMessageService) })
                BorlandIDE.AddService(service, this);
        }

        public IntPtr ParentHandle => IntPtr.Zero;

        public event EventHandler Idle
        {
            add { IdleHandlers++; }
            remove { IdleHandlers--; }
        }

        public int AddWizard(IOTAWizard wizard)
        {
            Wizards.Add(wizard);
            // The wizard's index in the list is the number AddWizard returns, so the first wizard
            // gets 0.
            return Wizards.Count - 1;
        }

        /// <summary>
        /// Every category lookup or addition answers with the fake itself, whose name and display
        /// name are both Tests.
        /// </summary>
        public IOTAGalleryCategory FindCategory(string idString) => this;
        public IOTAGalleryCategory AddCategory(IOTAGalleryCategory parentCategory, string idString, string displayName, IntPtr iconHandle) => this;
        public string DisplayName => "Tests";
        public string Name => "Tests";

        public IOTAProjectGroup MainProjectGroup => Group;

        public bool OpenProject(string projectName, bool newProjectGroup)
        {
            OpenedProjects.Add(projectName);
            return true;
        }

        public bool OpenFile(string fileName)
        {
            OpenedFiles.Add(fileName);
            return true;
        }

        /// <summary>
        /// Every message group is the fake itself; only title messages are recorded, and
        /// ShowMessageView does nothing.
        /// </summary>
        public IOTAMessageGroup GetGroup(string groupName) => this;
        public IOTAMessageGroup AddMessageGroup(string groupName) => this;
        public void ShowMessageView(IOTAMessageGroup group) { }
        public void AddTitleMessage(string messageText, IOTAMessageGroup group) => Messages.Add(messageText);
    }

    /// <summary>
    /// Plays a project group whose one and only, active project is itself, so the main group and
    /// the project are the same object.
    /// </summary>
    internal sealed class FakeProject : IOTAProject, IOTAProjectGroup
    {
        public readonly List<string> Added = new List<string>();

        public FakeProject(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
        public int ProjectCount => 1;
        public IOTAProject ActiveProject => this;
        public bool Close(bool forceClosed) => true;
        public void AddFile(string fileName) => Added.Add(fileName);
        public void AddFile(string fileName, string parentFileName) => Added.Add(fileName + " under " + parentFileName);
    }
}
