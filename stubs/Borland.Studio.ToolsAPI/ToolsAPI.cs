// Stand-in for the RAD Studio Open Tools API (Borland.Studio.ToolsAPI): only the members the
// plug-in calls. The services themselves are supplied by the host (stubs/RadStudioHost), which
// registers them with BorlandIDE.AddService, as the IDE does for its own services.
using System;
using System.Collections.Generic;

namespace Borland.Studio.ToolsAPI
{
    public static class BorlandIDE
    {
        private static readonly Dictionary<Type, object> fServices = new Dictionary<Type, object>();

        public static void AddService(Type serviceType, object service)
        {
            fServices[serviceType] = service;
        }

        public static object GetService(Type serviceType)
        {
            object service;
            return fServices.TryGetValue(serviceType, out service) ? service : null;
        }

        public static IOTAModuleServices ModuleServices
        {
            get { return (IOTAModuleServices)GetService(typeof(IOTAModuleServices)); }
        }
    }

    public interface IOTAService
    {
        IntPtr ParentHandle { get; }
    }

    public interface IOTAIdleNotifier
    {
        event EventHandler Idle;
    }

    public enum OTAMenuItemLocation
    {
        otamlBefore
    }

    public interface IOTAMenuItem
    {
        bool Enabled { get; set; }
        event EventHandler Executed;
    }

    public interface IOTAMainMenuService
    {
        IOTAMenuItem AddMenuItem(string destinationName, OTAMenuItemLocation location, string name, string text);
    }

    public interface IOTAWizard
    {
        string IDString { get; }
        string Name { get; }
        void Execute();
        void Destroyed();
    }

    public interface IOTAProjectWizard : IOTAWizard
    {
        string Author { get; }
        string Comment { get; }
        IntPtr Glyph { get; }
        IOTAGalleryCategory GalleryCategory { get; }
        string Designer { get; }
        string Personality { get; }
    }

    public interface IOTAWizardService
    {
        int AddWizard(IOTAWizard wizard);
    }

    public interface IOTAGalleryCategory
    {
        string DisplayName { get; }
    }

    public interface IOTAGalleryCategoryManager
    {
        IOTAGalleryCategory FindCategory(string idString);
        IOTAGalleryCategory AddCategory(IOTAGalleryCategory parentCategory, string idString, string displayName, IntPtr iconHandle);
    }

    public static class OTAGalleryCategories
    {
        public const string sCategoryDelphiNew = "Delphi.New";
    }

    public static class OTAEditorFileTypes
    {
        public const string cDefEdDefault = "Default";
    }

    public static class OTAIDEPersonalities
    {
        public const string sDelphiPersonality = "Delphi";
    }

    public interface IOTAModule
    {
        string FileName { get; }
        bool Close(bool forceClosed);
    }

    public interface IOTAProject : IOTAModule
    {
        void AddFile(string fileName);
        void AddFile(string fileName, string parentFileName);
    }

    public interface IOTAProjectGroup : IOTAModule
    {
        int ProjectCount { get; }
        IOTAProject ActiveProject { get; }
    }

    public interface IOTAModuleServices
    {
        IOTAProjectGroup MainProjectGroup { get; }
    }

    public interface IOTAActionService
    {
        bool OpenProject(string projectName, bool newProjectGroup);
        bool OpenFile(string fileName);
    }

    public interface IOTAMessageGroup
    {
        string Name { get; }
    }

    public interface IOTAMessageService
    {
        IOTAMessageGroup GetGroup(string groupName);
        IOTAMessageGroup AddMessageGroup(string groupName);
        void ShowMessageView(IOTAMessageGroup group);
        void AddTitleMessage(string messageText, IOTAMessageGroup group);
    }

    public interface IOTABitmapService
    {
        IntPtr LoadFromResourceID(string resourceDllName, int resourceId);
    }
}
