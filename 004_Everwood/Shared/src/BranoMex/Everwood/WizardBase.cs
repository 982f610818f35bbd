using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using BranoMex.Everwood.Live;
using Everwood.Templates;
using Licensing;
using ProjectItems2;

namespace BranoMex.Everwood
{
    /// <summary>
    /// The template wizard engine. A template is a folder that holds its definition in
    /// _templateinfo\&lt;name&gt;.config beside the template's files; each other folder under
    /// _templateinfo is a subproject, named by its code. Every $key$ of the replacements is put in
    /// the names and text contents of the items.
    /// </summary>
    public class WizardBase : IWizardEngine
    {
        private const string KEY_TEMPLATE_ID = "TemplateId";
        private const string KEY_PROJECT_NAME = "$name$";
        private const string KEY_PROJECT_SAFE_NAME = "$safename$";
        private const string KEY_PROJECT_LOCATION = "$location$";
        private const string DEFAULT_PROJECT_NAME = "New Project";
        private const string PRODUCT_NAME = "Everwood";
        private const int PAGE_COUNT = 1;

        private readonly IDictionary<string, string> fTemplateSettings;
        private readonly IStorageService fStorageService = new StorageService();
        private readonly List<string> fErrorLog = new List<string>();

        private string fDefinitionFolder;
        private string fTemplateFolder;
        private string fTitle;
        private string fIconFile;
        // The page is a WPF UserControl; it is held as object so that the engine loads without WPF.
        private object fPage;
        private int fPageIndex = -1;

        protected WizardBase(IDictionary<string, string> settings)
        {
            fTemplateSettings = settings;
        }

        public static IWizardEngine Create(IDictionary<string, string> settings)
        {
            return new WizardBase(settings);
        }

        public IDictionary<string, string> TemplateSettings
        {
            get { return fTemplateSettings; }
        }

        /// <summary>
        /// Finds the definition whose WizardId, else Id, is the TemplateId setting. The template's
        /// root is its TemplateFolder relative to the definition, else the definition folder's
        /// parent. Settings are only added where missing, so those set before stay.
        /// </summary>
        public bool LoadWizard(IList<string> definitionFolders)
        {
            UnloadWizard();
            var templateId = SettingsHelper.GetValue(fTemplateSettings, KEY_TEMPLATE_ID);
            string definitionFile = null;
            XmlElement definition = null;
            if (definitionFolders != null)
                foreach (var folder in definitionFolders)
                    if (FindDefinition(folder, templateId, out definitionFile, out definition))
                        break;
            if (definition == null)
                return false;

            fDefinitionFolder = fStorageService.GetFolderName(definitionFile);
            var templateFolder = ElementText(definition, "TemplateFolder");
            fTemplateFolder = String.IsNullOrEmpty(templateFolder)
                ? Path.GetDirectoryName(fDefinitionFolder)
                : Path.GetFullPath(fStorageService.CombinePath(fDefinitionFolder, templateFolder));
            fTitle = ElementText(definition, "Name");
            var icon = ElementText(definition, "Icon");
            fIconFile = String.IsNullOrEmpty(icon) ? null : fStorageService.CombinePath(fDefinitionFolder, icon);
            if (SettingsHelper.GetValue(fTemplateSettings, KEY_PROJECT_NAME) == null)
                SettingsHelper.SetValue(fTemplateSettings, KEY_PROJECT_NAME, ElementText(definition, "DefaultName") ?? DEFAULT_PROJECT_NAME);
            return fTemplateFolder != null && fStorageService.FolderExists(fTemplateFolder);
        }

        private bool FindDefinition(string folder, string templateId, out string definitionFile, out XmlElement definition)
        {
            definitionFile = null;
            definition = null;
            if (String.IsNullOrEmpty(folder) || !fStorageService.FolderExists(folder))
                return false;

            foreach (var file in fStorageService.GetFiles(folder, "*.config"))
            {
                try
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(fStorageService.ReadTextFile(file));
                    var root = xmlDoc.DocumentElement;
                    var id = ElementText(root, "WizardId") ?? ElementText(root, "Id");
                    if (id != null && String.Equals(id, templateId, StringComparison.OrdinalIgnoreCase))
                    {
                        definitionFile = file;
                        definition = root;
                        return true;
                    }
                }
                catch (Exception)
                {
                    // A file that is not a readable definition is skipped, as the gallery does.
                }
            }
            foreach (var subfolder in fStorageService.GetSubfolders(folder))
                if (FindDefinition(subfolder, templateId, out definitionFile, out definition))
                    return true;
            return false;
        }

        private static string ElementText(XmlElement element, string name)
        {
            var child = element == null ? null : element[name];
            return child == null ? null : child.InnerText;
        }

        public void UnloadWizard()
        {
            fDefinitionFolder = null;
            fTemplateFolder = null;
            fTitle = null;
            fIconFile = null;
            fPage = null;
            fPageIndex = -1;
        }

        /// <summary>
        /// Checks the licence of Everwood for the IDE's platform: Delphi in RAD Studio, .NET in
        /// Visual Studio.
        /// </summary>
        public bool CheckLicense()
        {
            var platform = SettingsHelper.GetValue(fTemplateSettings, "IdeCode") == "VS" ? ".NET" : "Delphi";
            var product = new LicensedProduct { Name = PRODUCT_NAME, Platform = platform };
            return LicenseChecker.CheckLicense(product, typeof(WizardBase).Assembly.GetName().Version.Major);
        }

        /// <summary>
        /// Adds $safename$ ($name$ with every character other than a letter, digit, '.' or '_'
        /// turned into '_') and $location$ (Documents\name) when they are missing.
        /// </summary>
        public void FinalizeProjectSettings()
        {
            var name = SettingsHelper.GetValue(fTemplateSettings, KEY_PROJECT_NAME) ?? DEFAULT_PROJECT_NAME;
            if (SettingsHelper.GetValue(fTemplateSettings, KEY_PROJECT_SAFE_NAME) == null)
                SettingsHelper.SetValue(fTemplateSettings, KEY_PROJECT_SAFE_NAME,
                    new string(name.Select(c => Char.IsLetterOrDigit(c) || c == '.' || c == '_' ? c : '_').ToArray()));
            if (SettingsHelper.GetValue(fTemplateSettings, KEY_PROJECT_LOCATION) == null)
                SettingsHelper.SetValue(fTemplateSettings, KEY_PROJECT_LOCATION,
                    fStorageService.CombinePath(Environment.GetFolderPath(Environment.SpecialFolder.Personal), name));
        }

        public Stream WizardIcon
        {
            get
            {
                if (fIconFile != null)
                    try
                    {
                        return new MemoryStream(fStorageService.ReadBinaryFile(fIconFile));
                    }
                    catch (Exception)
                    {
                        // A missing icon file falls back to the blank icon.
                    }
                return GetArt("Blank.ico");
            }
        }

        public Stream WizardSidebar
        {
            get { return GetArt("Blank.png"); }
        }

        public Stream WizardLogo
        {
            get { return null; }
        }

        public string WizardTitle
        {
            get { return fTitle ?? String.Empty; }
        }

        private static Stream GetArt(string name)
        {
            return typeof(WizardBase).Assembly.GetManifestResourceStream("BranoMex.Everwood." + name);
        }

        public bool IsFirstWizardPage
        {
            get { return fPageIndex <= 0; }
        }

        public bool IsLastWizardPage
        {
            get { return fPageIndex >= PAGE_COUNT - 1; }
        }

        /// <summary>
        /// The engine has one page, with the project name and location.
        /// </summary>
        public object GetWizardPage(bool next)
        {
            fPageIndex = Math.Max(0, Math.Min(PAGE_COUNT - 1, fPageIndex + (next ? 1 : -1)));
            return fPage ?? (fPage = CreatePage());
        }

        private object CreatePage()
        {
            return new WizardPage(fTemplateSettings);
        }

        public List<IProjectItem> GenerateProjectItems(string projectCode, IDictionary<string, string> replacements)
        {
            var items = new List<IProjectItem>();
            CollectItems(GetProjectFolder(projectCode), String.Empty, replacements, true, items);
            return items;
        }

        public IList<IProjectItem> EnumerateProjectItems(string projectCode, IDictionary<string, string> replacements)
        {
            var items = new List<IProjectItem>();
            CollectItems(GetProjectFolder(projectCode), String.Empty, replacements, false, items);
            return items;
        }

        /// <summary>
        /// Every file of a template is an item, so there is nothing left to generate here.
        /// </summary>
        public void GenerateProjectFiles(string projectCode, object project = null)
        {
        }

        public IEnumerable<string> GetSubprojectsCodes()
        {
            if (fDefinitionFolder == null)
                return new string[0];
            return fStorageService.GetSubfolders(fDefinitionFolder).Select(folder => Path.GetFileName(folder)).ToArray();
        }

        public IEnumerable<string> GetErrorLog()
        {
            var result = fErrorLog.ToArray();
            fErrorLog.Clear();
            return result;
        }

        private string GetProjectFolder(string projectCode)
        {
            if (String.IsNullOrEmpty(projectCode))
                return fTemplateFolder;
            return fDefinitionFolder == null ? null : fStorageService.CombinePath(fDefinitionFolder, projectCode);
        }

        private void CollectItems(string folder, string path, IDictionary<string, string> replacements, bool withContents, List<IProjectItem> items)
        {
            if (folder == null || !fStorageService.FolderExists(folder))
                return;

            foreach (var subfolder in fStorageService.GetSubfolders(folder).OrderBy(s => s, StringComparer.Ordinal))
            {
                var name = Replace(fStorageService.GetFileName(subfolder), replacements);
                items.Add(new TemplateFolder(path, name));
                CollectItems(subfolder, fStorageService.CombinePath(path, name), replacements, withContents, items);
            }
            foreach (var file in fStorageService.GetFiles(folder).OrderBy(s => s, StringComparer.Ordinal))
            {
                byte[] contents = null;
                if (withContents)
                    try
                    {
                        contents = ReplaceContents(fStorageService.ReadBinaryFile(file), replacements);
                    }
                    catch (Exception)
                    {
                        fErrorLog.Add(String.Format("cannot read {0}", file));
                        continue;
                    }
                items.Add(new TemplateFile(path, Replace(fStorageService.GetFileName(file), replacements), contents));
            }
        }

        private static string Replace(string text, IDictionary<string, string> replacements)
        {
            if (replacements != null)
                foreach (var pair in replacements)
                    if (!String.IsNullOrEmpty(pair.Key) && text.IndexOf(pair.Key, StringComparison.Ordinal) >= 0)
                        text = text.Replace(pair.Key, pair.Value ?? String.Empty);
            return text;
        }

        /// <summary>
        /// A file with a NUL byte is binary and stays as it is. Text is read as UTF-8 (its BOM kept)
        /// or, when it is not valid UTF-8, in the system's ANSI code page, and written back alike.
        /// </summary>
        private static byte[] ReplaceContents(byte[] contents, IDictionary<string, string> replacements)
        {
            if (Array.IndexOf(contents, (byte)0) >= 0)
                return contents;
            Encoding encoding = new UTF8Encoding(false, true);
            string text;
            try
            {
                text = encoding.GetString(contents);
            }
            catch (DecoderFallbackException)
            {
                encoding = Encoding.Default;
                text = encoding.GetString(contents);
            }
            return encoding.GetBytes(Replace(text, replacements));
        }
    }
}
