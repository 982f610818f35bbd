/*
 * Finds the template definitions for the running IDE and turns them into gallery wizards. Root
 * folders come from the registry values under a key named after IdeNameEx, and each root is walked
 * recursively for *.config files. Each file parses into an XmlDocument keyed by the name of its
 * folder. Execute builds a ProjectWizard from each document and keeps those whose version range
 * covers the IDE version.
 */
namespace Everwood.Templates
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Linq;
	using global::System.Xml;
	using Borland.Studio.ToolsAPI;
	using BranoMex.Everwood;
	using BranoMex.Everwood.RadStudio.Wizard;

	static partial class WizardDefinitions
	{
		private static readonly RadStudioIdeServices fIdeService = new RadStudioIdeServices();

		/// <summary>
		/// Depth first: the definition files of a folder are read before its subfolders are walked.
		/// </summary>
		private static void GetWizardDefinitionsXml(IList<string> folders, IDictionary<string, XmlDocument> definitions)
		{
			if (folders != null)
			{
				foreach (var folder in folders)
				{
					if (String.IsNullOrEmpty(folder) || !fStorageService.FolderExists(folder))
					{
						continue;
					}

					IList<String> files;
					IList<String> subfolders;

					try
					{
						files = fStorageService.GetFiles(folder, "*.config");
						subfolders = fStorageService.GetSubfolders(folder);
					}
					catch (Exception)
					{
						// A listing failure skips this folder only; the remaining sibling folders
						// are still walked.
						continue;
					}
					if (files != null)
					{
						foreach (var filename in files)
						{
							try
							{
								var xmlDoc = new XmlDocument();
								xmlDoc.XmlResolver = null;
								var folderXml = fStorageService.ReadTextFile(filename);
								xmlDoc.LoadXml(folderXml);

								// Dictionary.Add throws on a folder name it already holds, and the
								// catch below skips that file, so the first definition found for a
								// folder name is kept.
								definitions.Add(fStorageService.GetFolderName(filename), xmlDoc);
							}
							catch (Exception)
							{
								// Unreadable or malformed files are skipped one by one.
								continue;
							}
						}
					}
					GetWizardDefinitionsXml(subfolders, definitions);
				}
			}
		}


		public static IList<string> GetWizardDefinitionFolders()
		{
			try
			{
				const string BranoMexEverwoodTemplateEnginePath = @"SOFTWARE\BranoMex\Everwood\Template Engine\{0}";
				var templateFolders = String.Format(BranoMexEverwoodTemplateEnginePath, fIdeService.IdeNameEx);
				// Every registry value under the key is a root folder; empty values are dropped.
				var folders = fRegistryService.ReadRegistryKeyValues<string>(templateFolders);
				return folders.Values.Where(folder => !String.IsNullOrEmpty(folder)).ToArray();
			}
			catch (Exception)
			{
			}
			// A failed registry read yields an empty list, so no wizards are offered.
			return (new String[] { } as IList<string>);
		}

		public static ICollection<IOTAProjectWizard> Execute()
		{
			var folders = GetWizardDefinitionFolders();
			var definitionXmls = new Dictionary<string, XmlDocument>();
			var definitionWizards = new Dictionary<string, IOTAProjectWizard>();

			GetWizardDefinitionsXml(folders, definitionXmls);

			if (definitionXmls != null)
			{
				foreach (var definitionEntry in definitionXmls)
				{
					try
					{
						// The dictionary key, the folder name, is used as the location that
						// relative icon paths are combined with.
						var wizard = BranoMex.Everwood.RadStudio.Wizard.ProjectWizard.Create(definitionEntry.Value.DocumentElement, definitionEntry.Key);
						var ideVersion = fIdeService.IdeVersion;
						// The range is inclusive, e.g. IDE version 15 passes with min 14 and max
						// 16; the defaults 0..999 accept any version, and a later wizard with the
						// same IDString replaces an earlier one.
						if ((wizard as ProjectWizard).RadMinVersion <= ideVersion && ideVersion <= (wizard as ProjectWizard).RadMaxVersion)
							definitionWizards[wizard.IDString] = wizard;
					}
					catch (ArgumentException)
					{
					}
				}
			}
			return definitionWizards.Values;
		}

	}
}
