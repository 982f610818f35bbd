// Stand-in for the RAD Studio IDE: the main window with the Help menu, the gallery of the wizards
// the plug-in adds, the project group and the message view. It offers the Open Tools API services
// the plug-in calls, loads the plug-in with Register.IDERegister() and raises Idle once.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Borland.Studio.ToolsAPI;
using BranoMex.Everwood.RadStudio;

namespace RadStudioHost
{
    internal sealed class HostForm : Form, IOTAService, IOTAIdleNotifier, IOTAMainMenuService, IOTAWizardService,
        IOTAGalleryCategoryManager, IOTAModuleServices, IOTAActionService, IOTAMessageService, IOTABitmapService
    {
        private static readonly string[] GroupExtensions = { ".groupproj", ".bdsgroup", ".bpg" };
        private static readonly string[] ProjectExtensions = { ".dproj", ".bdsproj", ".dpr" };

        private readonly string fExecuteId;
        private readonly MenuStrip fMenu = new MenuStrip();
        private readonly TreeView fGallery = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly TreeView fProjects = new TreeView { Dock = DockStyle.Fill };
        private readonly ListBox fMessages = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly List<IOTAWizard> fWizards = new List<IOTAWizard>();
        private readonly Dictionary<string, GalleryCategory> fCategories = new Dictionary<string, GalleryCategory>();
        private readonly Dictionary<string, MessageGroup> fMessageGroups = new Dictionary<string, MessageGroup>();
        private ProjectGroup fProjectGroup;

        public event EventHandler Idle;

        public HostForm(string executeId)
        {
            fExecuteId = executeId;
            Text = "RAD Studio (host stand-in)";
            ClientSize = new Size(900, 600);
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 0);

            var fileMenu = new ToolStripMenuItem("&File") { Name = "FileMenu" };
            var executeItem = new ToolStripMenuItem("&New from Gallery") { Name = "FileNewItem" };
            executeItem.Click += (sender, e) => ExecuteSelectedWizard();
            var exitItem = new ToolStripMenuItem("E&xit") { Name = "FileExitItem" };
            exitItem.Click += (sender, e) => Close();
            fileMenu.DropDownItems.AddRange(new ToolStripItem[] { executeItem, exitItem });
            var helpMenu = new ToolStripMenuItem("&Help") { Name = "HelpMenu" };
            var aboutItem = new ToolStripMenuItem("&About...") { Name = "HelpAboutItem" };
            aboutItem.Click += (sender, e) => MessageBox.Show(this, "RAD Studio host stand-in, ToolsAPI " + typeof(IOTAService).Assembly.GetName().Version, "About");
            helpMenu.DropDownItems.Add(aboutItem);
            fMenu.Items.AddRange(new ToolStripItem[] { fileMenu, helpMenu });

            fGallery.NodeMouseDoubleClick += (sender, e) => ExecuteSelectedWizard();
            var galleryPanel = Framed("Gallery (double-click a wizard to run it)", fGallery);
            var projectsPanel = Framed("Project group", fProjects);
            var messagesPanel = Framed("Messages", fMessages);

            var top = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 420 };
            top.Panel1.Controls.Add(galleryPanel);
            top.Panel2.Controls.Add(projectsPanel);
            var main = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 400 };
            main.Panel1.Controls.Add(top);
            main.Panel2.Controls.Add(messagesPanel);
            Controls.Add(main);
            Controls.Add(fMenu);
            MainMenuStrip = fMenu;

            // Only this one built-in gallery id is known here, so FindCategory gives null for any
            // other built-in id unless a plug-in has added it with AddCategory, whereas RAD Studio
            // already registers all of its own gallery categories.
            fCategories[OTAGalleryCategories.sCategoryDelphiNew] = new GalleryCategory("Delphi Projects");
        }

        private static Control Framed(string caption, Control content)
        {
            var box = new GroupBox { Text = caption, Dock = DockStyle.Fill };
            box.Controls.Add(content);
            return box;
        }

        /// <summary>
        /// Offers the services, loads the plug-in, then raises Idle once the window is up.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (var service in new[] { typeof(IOTAService), typeof(IOTAIdleNotifier), typeof(IOTAMainMenuService), typeof(IOTAWizardService),
                typeof(IOTAGalleryCategoryManager), typeof(IOTAModuleServices), typeof(IOTAActionService), typeof(IOTAMessageService), typeof(IOTABitmapService) })
                BorlandIDE.AddService(service, this);
            try
            {
                Register.IDERegister();
            }
            catch (Exception ex)
            {
                Log("IDE", "Cannot load the plug-in: " + ex);
            }
            EventHandler onIdle = null;
            onIdle = (sender, args) =>
            {
                Application.Idle -= onIdle;
                Idle?.Invoke(this, EventArgs.Empty);
                if (fExecuteId != null)
                    BeginInvoke(new Action(() => ExecuteWizard(fWizards.FirstOrDefault(w => w.IDString == fExecuteId))));
            };
            Application.Idle += onIdle;
        }

        private void ExecuteSelectedWizard()
        {
            ExecuteWizard(fGallery.SelectedNode == null ? null : fGallery.SelectedNode.Tag as IOTAWizard);
        }

        private void ExecuteWizard(IOTAWizard wizard)
        {
            if (wizard == null)
                return;
            Log("IDE", "Executing " + wizard.IDString);
            try
            {
                wizard.Execute();
                Log("IDE", wizard.IDString + " finished");
            }
            catch (Exception ex)
            {
                Log("IDE", wizard.IDString + " failed: " + ex.GetType().FullName + ": " + ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }

        private void Log(string group, string text)
        {
            var line = String.Format("[{0}] {1}", group, text);
            Console.WriteLine(line);
            fMessages.Items.Add(line);
            fMessages.TopIndex = fMessages.Items.Count - 1;
        }

        // IOTAService
        public IntPtr ParentHandle
        {
            get { return Handle; }
        }

        // IOTAMainMenuService
        public IOTAMenuItem AddMenuItem(string destinationName, OTAMenuItemLocation location, string name, string text)
        {
            var destination = FindMenuItem(fMenu.Items, destinationName);
            if (destination == null)
                throw new ArgumentException("No menu item " + destinationName, "destinationName");
            ToolStripItem item = text == "-" ? (ToolStripItem)new ToolStripSeparator() : new ToolStripMenuItem(text);
            item.Name = name;
            var siblings = ((ToolStripDropDownItem)destination.OwnerItem).DropDownItems;
            // The location argument is ignored, so the new item always goes just before
            // destinationName among its siblings, whereas the Tools API also lets an item be
            // placed after the destination or as its child.
            siblings.Insert(siblings.IndexOf(destination), item);
            Log("IDE", "Menu: " + destination.OwnerItem.Text.Replace("&", "") + " / " + text);
            return new MenuItem(item);
        }

        private static ToolStripMenuItem FindMenuItem(ToolStripItemCollection items, string name)
        {
            foreach (var item in items.OfType<ToolStripMenuItem>())
            {
                var found = item.Name == name ? item : FindMenuItem(item.DropDownItems, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        // IOTAWizardService
        public int AddWizard(IOTAWizard wizard)
        {
            fWizards.Add(wizard);
            var projectWizard = wizard as IOTAProjectWizard;
            var category = projectWizard == null ? null : projectWizard.GalleryCategory;
            var categoryName = category == null ? "Other" : category.DisplayName;
            var categoryNode = fGallery.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == categoryName) ?? fGallery.Nodes.Add(categoryName);
            categoryNode.Nodes.Add(new TreeNode(wizard.Name) { Tag = wizard, ToolTipText = projectWizard == null ? null : projectWizard.Comment });
            categoryNode.Expand();
            Log("IDE", "Gallery: " + categoryName + " / " + wizard.Name + " (" + wizard.IDString + ")"
                + (projectWizard != null && projectWizard.Glyph != IntPtr.Zero ? ", with its glyph" : ""));
            return fWizards.Count - 1;
        }

        // IOTAGalleryCategoryManager
        public IOTAGalleryCategory FindCategory(string idString)
        {
            GalleryCategory category;
            return idString != null && fCategories.TryGetValue(idString, out category) ? category : null;
        }

        public IOTAGalleryCategory AddCategory(IOTAGalleryCategory parentCategory, string idString, string displayName, IntPtr iconHandle)
        {
            // parentCategory and iconHandle are ignored, so every category here is flat and has no
            // icon, unlike RAD Studio, which nests a new category under its parent.
            var category = new GalleryCategory(displayName);
            fCategories[idString] = category;
            return category;
        }

        // IOTAModuleServices
        public IOTAProjectGroup MainProjectGroup
        {
            get { return fProjectGroup; }
        }

        internal void CloseProjectGroup()
        {
            fProjectGroup = null;
            RefreshProjectGroup();
        }

        internal void RefreshProjectGroup()
        {
            fProjects.BeginUpdate();
            fProjects.Nodes.Clear();
            if (fProjectGroup != null)
            {
                var groupNode = fProjects.Nodes.Add(String.IsNullOrEmpty(fProjectGroup.FileName) ? "ProjectGroup1" : fProjectGroup.FileName);
                foreach (var project in fProjectGroup.Projects)
                {
                    var projectNode = groupNode.Nodes.Add(project.FileName);
                    foreach (var file in project.Files)
                    {
                        var parent = file.Value == null ? null : projectNode.Nodes.Cast<TreeNode>()
                            .FirstOrDefault(n => String.Equals(Path.GetFileName(n.Text), file.Value, StringComparison.OrdinalIgnoreCase));
                        (parent ?? projectNode).Nodes.Add(file.Key);
                    }
                }
                fProjects.ExpandAll();
            }
            fProjects.EndUpdate();
        }

        // IOTAActionService
        public bool OpenProject(string projectName, bool newProjectGroup)
        {
            if (!File.Exists(projectName))
                return false;
            var extension = Path.GetExtension(projectName);
            if (GroupExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                fProjectGroup = new ProjectGroup(this, projectName);
                foreach (var project in ProjectGroup.ReadGroupProjects(projectName))
                    fProjectGroup.Projects.Add(new Project(this, project));
            }
            else
            {
                if (fProjectGroup == null || newProjectGroup)
                    fProjectGroup = new ProjectGroup(this, String.Empty);
                fProjectGroup.Projects.Add(new Project(this, projectName));
            }
            fProjectGroup.ActiveProject = fProjectGroup.Projects.LastOrDefault();
            RefreshProjectGroup();
            Log("IDE", "Opened " + projectName);
            return true;
        }

        public bool OpenFile(string fileName)
        {
            var extension = Path.GetExtension(fileName);
            if (GroupExtensions.Concat(ProjectExtensions).Contains(extension, StringComparer.OrdinalIgnoreCase))
                return OpenProject(fileName, true);
            Log("IDE", "Opened " + fileName);
            return File.Exists(fileName);
        }

        // IOTAMessageService
        public IOTAMessageGroup GetGroup(string groupName)
        {
            MessageGroup group;
            return fMessageGroups.TryGetValue(groupName, out group) ? group : null;
        }

        public IOTAMessageGroup AddMessageGroup(string groupName)
        {
            var group = new MessageGroup(groupName);
            fMessageGroups[groupName] = group;
            return group;
        }

        public void ShowMessageView(IOTAMessageGroup group)
        {
            fMessages.Focus();
        }

        public void AddTitleMessage(string messageText, IOTAMessageGroup group)
        {
            Log(group.Name, messageText);
        }

        // IOTABitmapService: the host has no resource DLLs to load from.
        public IntPtr LoadFromResourceID(string resourceDllName, int resourceId)
        {
            return IntPtr.Zero;
        }

        private sealed class MenuItem : IOTAMenuItem
        {
            private readonly ToolStripItem fItem;

            public MenuItem(ToolStripItem item)
            {
                fItem = item;
                fItem.Click += (sender, e) => Executed?.Invoke(this, e);
            }

            public bool Enabled
            {
                get { return fItem.Enabled; }
                set { fItem.Enabled = value; }
            }

            public event EventHandler Executed;
        }

        private sealed class GalleryCategory : IOTAGalleryCategory
        {
            public GalleryCategory(string displayName)
            {
                DisplayName = displayName;
            }

            public string DisplayName { get; private set; }
        }

        private sealed class MessageGroup : IOTAMessageGroup
        {
            public MessageGroup(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }
        }
    }
}
