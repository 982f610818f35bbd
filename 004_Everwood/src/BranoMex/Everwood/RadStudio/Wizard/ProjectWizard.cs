/*
 * Exposes one template definition to the RAD Studio IDE as a project wizard in the gallery. Create
 * fills the fields from a definition element, the IDE reads the properties for the gallery entry,
 * and it calls Execute when the user picks the template. Execute builds a wizard engine, seeds its
 * TemplateSettings with IDE, default and custom values, loads the definition, picks a generator by
 * kind, shows the dialog, and then passes the $-delimited settings to CreateProject.
 * FinalizeGenerator runs only after CreateProject returns true.
 */
namespace BranoMex.Everwood.RadStudio.Wizard
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Windows;
	using System.Windows.Interop;
	using System.Xml;
	using System.Drawing;

	using System.Collections.Generic;

	using Borland.Studio.ToolsAPI;

	using BranoMex.Everwood.RadStudio.Wizard;
	using global::Everwood.Templates;
	using System.Windows.Forms;

	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	sealed partial class ProjectWizard : IOTAProjectWizard
	{
		/// <summary>
		/// Static, so one instance is shared by every wizard; its constructor publishes the IDE
		/// handle and client name when this type is first initialized.
		/// </summary>
		private static readonly RadStudioIdeServices fIdeService = new RadStudioIdeServices();
		private readonly WizardKind fWizardKind;
		private string fTemplateFolder;
		private string fDefaultProjectName;
		/// <summary>
		/// Inner XML of the AdditionalSettings element; it is parsed again on each Execute by
		/// SetCustomSettings.
		/// </summary>
		private string fWizardData;
		/// <summary>
		/// Falls back to the category name in Create when the definition has no CategoryId.
		/// </summary>
		private readonly string fCategoryId;
		private readonly string fCategoryName;

		private string fGlyphFilename;
		/// <summary>
		/// Icon bytes read lazily by Glyph and cached; they stay null if the read fails, so the
		/// next read of Glyph tries again.
		/// </summary>
		private byte[] fGlyphData;

		private readonly string fIDString;
		private readonly string fName;
		private string fAuthor;
		private string fComment;
		/// <summary>
		/// Create defaults this range to 0..999; WizardDefinitions.Execute compares it inclusively
		/// with the IDE major version.
		/// </summary>
		private int fRadMinVersion;
		private int fRadMaxVersion;
		private string fWizardId;

		[Obfuscation(Exclude = true)]
        public IOTAGalleryCategory GalleryCategory
		{
			// Looks the category up by fCategoryId and, if it is absent, adds it under the Delphi
			// New category with fCategoryName as its title, so later reads find the added
			// category.
			get
			{
				var categoryManager = (IOTAGalleryCategoryManager)BorlandIDE.GetService(typeof(IOTAGalleryCategoryManager));
				var VCLCategory = categoryManager.FindCategory(fCategoryId);
				if (VCLCategory != null) return VCLCategory;

				var delphiNewCategory = categoryManager.FindCategory(OTAGalleryCategories.sCategoryDelphiNew);
				VCLCategory = categoryManager.AddCategory(delphiNewCategory, fCategoryId, fCategoryName, IntPtr.Zero);

				return VCLCategory;
			}
		}

		[Obfuscation(Exclude = true)]
		public IntPtr Glyph
		{
			// A read or decode failure falls through to the default glyph; with no Icon entry the
			// default is returned without touching storage.
			get
			{
				if (!String.IsNullOrEmpty(fGlyphFilename))
				{
					try
					{
						if (fGlyphData == null) fGlyphData = fStorageService.ReadBinaryFile(fGlyphFilename);
						var icon = new Icon(new MemoryStream(fGlyphData));
						return icon.Handle;
					}
					catch (Exception)
					{
						//swallow and load the default template glyph
					}
				}
				return Strings.DefaultTemplateGlyph.Handle;
			}
		}

		private void SetIdeInformation(IWizardEngine wizard)
		{
			wizard.TemplateSettings.SmartSet("IdeCode", fIdeService.GetIdeCode());
			wizard.TemplateSettings.SmartSet("IdeName", fIdeService.IdeName);
			// Invariant formatting keeps the version plain digits, e.g. 15 becomes "15" whatever
			// the user's locale.
			wizard.TemplateSettings.SmartSet("IdeVersion", fIdeService.IdeVersion.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		private void SetDefaultSettings(IWizardEngine wizard)
		{
			wizard.TemplateSettings.SmartSet("TemplateId", fWizardId);
			// Sets $guid0$ through $guid9$, each to a fresh GUID in braced "B" form; the
			// surrounding $ signs let FillReplacementsDictionary pass them on, while TemplateId is
			// not passed.
			for (int i = 0; i <= 9; i++) wizard.TemplateSettings.SmartSet(String.Format(@"$guid{0}$", i), Guid.NewGuid().ToString("B"));
		}

		private void SetCustomSettings(IWizardEngine wizard)
		{
			// With no data, or data that is not well-formed XML, the settings are left untouched.
			if (String.IsNullOrEmpty(fWizardData)) return;
			var xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			try
			{
				xmlDoc.LoadXml(fWizardData);
			}
			catch (XmlException)
			{
				return;
			}

			// fWizardData must hold one root element; each child of it becomes a setting named
			// after the element with its inner XML as value, e.g. <R><Foo>bar</Foo></R> sets Foo
			// to "bar".
			var root = xmlDoc.DocumentElement;
			if (root != null)
			{
				foreach (XmlNode node in root)
				{
					wizard.TemplateSettings.SmartSet(node.Name, node.InnerXml);
				}
			}
		}

		private bool ShowGUI(IWizardEngine wizard)
		{
			// The license is checked before any window is built; a failed check counts the same as
			// a cancelled dialog.
			if (!wizard.CheckLicense()) return false;

			var myWindow = new HostWindow(wizard);
			var helper = new WindowInteropHelper(myWindow);
			// Parenting the WPF window to the IDE main window keeps the dialog in front of the
			// IDE.
			helper.Owner = (BorlandIDE.GetService(typeof(IOTAService)) as IOTAService).ParentHandle;
			System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(myWindow);
			// ShowDialog returns a nullable bool, so a null result is treated as cancel.
			return myWindow.ShowDialog() == true;
		}

		private IDictionary<string, string> FillReplacementsDictionary(IWizardEngine wizard)
		{
			var result = new Dictionary<string, string>(32);
			var settings = wizard.TemplateSettings;
			if (settings != null)
			{
				foreach (var s in settings)
				{
					var key = s.Key;
					// Only keys of three or more characters that start and end with '$' are
					// copied, e.g. "$guid3$" passes while "$$" and "TemplateId" are skipped.
					if ((key == null) || (key.Length < 3)) continue;
					if (key[0] != '$' || key[key.Length - 1] != '$') continue;
					result.SmartSet(key, s.Value);
				}
			}
			return result;
		}

		/// <summary>
		/// Reached only through Create, which supplies the fallbacks for wizardId and categoryId.
		/// </summary>
		private ProjectWizard(string id, WizardKind kind, string name, string wizardId, string categoryId, string categoryName)
		{
			fIDString = id;
			fWizardKind = kind;
			fName = name;
			fWizardId = wizardId;
			fCategoryId = categoryId;
			fCategoryName = categoryName;
		}

		[Obfuscation(Exclude = true)]
		public void Execute()
		{
			IWizardEngine wizard = null;
			bool wizardLoaded = false;
			// The settings are seeded before LoadWizard runs; the status form is hidden in
			// finally, and an exception from loading leaves Execute.
			using (var sf = new StatusForm())
			{
				sf.ShowMe(null, "Loading template...");
				try
				{
					wizard = WizardBase.Create(new Dictionary<string, string>(16));
					SetIdeInformation(wizard);
					SetDefaultSettings(wizard);
					SetCustomSettings(wizard);
					wizardLoaded = wizard.LoadWizard(WizardDefinitions.GetWizardDefinitionFolders());
				}
				finally
				{
					sf.HideMe();
				}
			}

			if (!wizardLoaded)
			{
				// A definition that failed to load is reported and abandoned without calling
				// UnloadWizard.
				System.Windows.Forms.MessageBox.Show("Wizard definition for this template was not found", "BranoMex Template Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			ProjectGenerator generator = null;

			// Module templates get a WizardProjectGenerator and Application templates an
			// ApplicationGenerator; both share the engine and the services.
			switch (fWizardKind)
			{
				case WizardKind.Application:
					generator = new ApplicationGenerator(fCategoryName, wizard, fIdeService, fStorageService);
					break;
				case WizardKind.Module:
					generator = new WizardProjectGenerator(fCategoryName, wizard, fIdeService, fStorageService);
					break;
			}

			try
			{
				generator.PrepareGenerator();
			}
			catch (GeneratorException)
			{
				wizard.UnloadWizard();
				return;
			}
			catch (WizardException e)
			{
				if (!String.IsNullOrEmpty(e.Message)) System.Windows.Forms.MessageBox.Show(e.Message, "BranoMex Template Wizard", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				wizard.UnloadWizard();
				return;
			}

			// If the dialog is cancelled or the license check fails, the method unloads the wizard
			// and returns without generating anything.
			if (!ShowGUI(wizard))
			{
				wizard.UnloadWizard();
				return;
			}

			using (var sf = new StatusForm())
			{
				try
				{
					sf.Text = "Creating Project...";

					var logo = wizard.WizardLogo;
					if (logo != null) sf.Logo = System.Drawing.Image.FromStream(logo);
					sf.ShowMe(null, "Creating Project...");
					// Settings are finalized before the replacements are built, so the dictionary
					// carries the final values.
					wizard.FinalizeProjectSettings();
					var replacements = FillReplacementsDictionary(wizard);
					// A false result returns early; finally still unloads the engine, and
					// FinalizeGenerator is skipped.
					if (!generator.CreateProject(replacements)) return;
				}
				catch (Exception exc)
				{
					// A failed project is not finalized: the error is shown and nothing is opened.
					System.Windows.Forms.MessageBox.Show(exc.ToString());
					return;
				}
				finally
				{
					// Runs on success, failure and exception alike, so the engine is already
					// unloaded when FinalizeGenerator runs.
					wizard.UnloadWizard();
					sf.HideMe();
				}
			}
			generator.FinalizeGenerator();
		}

		[Obfuscation(Exclude = true)]
		public void Destroyed()
		{
		}

		public static IOTAProjectWizard Create(XmlElement source, string location)
		{
			// Id, Name and CategoryName are required; the ArgumentException thrown when one is
			// missing lets WizardDefinitions.Execute skip that definition.
			var id = source["Id"] == null?null:source["Id"].InnerText;
			// Only the exact text "Module" selects a module wizard; a missing or other Kind means
			// Application.
			var kind = source["Kind"] == null ? WizardKind.Application : (source["Kind"].InnerText == "Module" ? WizardKind.Module : WizardKind.Application);
			var name = source["Name"] == null ? null : source["Name"].InnerText;
			var wizardId = source["WizardId"] == null ? null : source["WizardId"].InnerText;
			var categoryId = source["CategoryId"] == null ? null : source["CategoryId"].InnerText;
			var categoryName = source["CategoryName"] == null ? null : source["CategoryName"].InnerText;
			if (String.IsNullOrEmpty(id) || String.IsNullOrEmpty(name) || String.IsNullOrEmpty(categoryName)) throw new ArgumentException("Template definition Xml doesn't contain all needed information", "source");
			// WizardId defaults to the Id, and CategoryId defaults to the category name.
			var wizard = new ProjectWizard(id, kind, name, wizardId ?? id, categoryId ?? categoryName, categoryName);
			wizard.Author = source["Author"] == null ? String.Empty : source["Author"].InnerText;
			wizard.Comment = source["Comment"] == null ? String.Empty : source["Comment"].InnerText;
			int minVersion;
			// A missing or non-numeric MinVersion gives 0, e.g. "15" gives 15 but "abc" gives 0;
			// MaxVersion likewise falls back to 999.
			if (Int32.TryParse(source["MinVersion"] == null ? "" : source["MinVersion"].InnerText, out minVersion)) wizard.RadMinVersion = minVersion; else wizard.RadMinVersion = 0;
			int maxVersion;
			if (Int32.TryParse(source["MaxVersion"] == null ? "" : source["MaxVersion"].InnerText, out maxVersion)) wizard.RadMaxVersion = maxVersion; else wizard.RadMaxVersion = 999;
			wizard.fDefaultProjectName = source["DefaultName"] == null ? "New Project" : source["DefaultName"].InnerText;
			wizard.fTemplateFolder = source["TemplateFolder"] == null ? null : source["TemplateFolder"].InnerText;
			wizard.fWizardData = source["AdditionalSettings"] == null ? null : source["AdditionalSettings"].InnerXml;
			wizard.fGlyphFilename = source["Icon"] == null ? null : source["Icon"].InnerText;
			// Relative icon names are combined with the folder name under which WizardDefinitions
			// keyed this definition.
			if (!String.IsNullOrEmpty(wizard.fGlyphFilename)) wizard.fGlyphFilename = fStorageService.CombinePath(location, wizard.fGlyphFilename);
			return wizard;
		}

		[Obfuscation(Exclude = true)]
		public string IDString
		{
			get { return fIDString; }
		}

		[Obfuscation(Exclude = true)]
		public string Name
		{
			get { return fName; }
		}

		[Obfuscation(Exclude = true)]
		public string Author
		{
			get { return fAuthor; }
			private set { fAuthor = value; }
		}

		[Obfuscation(Exclude = true)]
		public string Comment
		{
			get { return fComment; }
			private set { fComment = value; }
		}

		[Obfuscation(Exclude = true)]
		public int RadMinVersion
		{
			get { return fRadMinVersion; }
			private set { fRadMinVersion = value; }
		}

		[Obfuscation(Exclude = true)]
		public int RadMaxVersion
		{
			get { return fRadMaxVersion; }
			private set { fRadMaxVersion = value; }
		}

		[Obfuscation(Exclude = true)]
		public string Designer
		{
			// Designer and Personality are fixed, so every template registers under the Delphi
			// personality whatever its kind.
			get { return OTAEditorFileTypes.cDefEdDefault; }
		}

		[Obfuscation(Exclude = true)]
		public string Personality
		{
			get { return OTAIDEPersonalities.sDelphiPersonality; }
		}

		[Obfuscation(Exclude = true)]
		public string WizardId
		{
			get { return fWizardId; }
			private set { fWizardId = value; }
		}
	}
}
