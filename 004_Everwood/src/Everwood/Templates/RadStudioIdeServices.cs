/*
 * Supplies RAD Studio specifics to the shared IDE services base. The IDE version is the major
 * version of the assembly that defines IOTAService, and the display name and platform flags are
 * derived from that same number. Building an instance publishes the IDE parent window handle and
 * the version-specific name to the Live classes, so the IDE's IOTAService must be available at
 * that point. Opening projects and showing messages go through IDE services fetched from
 * BorlandIDE.GetService on each call.
 */
namespace Everwood.Templates
{
	using System;
	using System.IO;
	using System.Reflection;
	using Borland.Studio.ToolsAPI;

	public class RadStudioIdeServices : BranoMex.Everwood.IdeServices
	{
		/// <summary>
		/// Looks only at the folder's own files, in the order Directory.GetFiles lists them, and
		/// opens the first whose extension matches without regard to case.
		/// </summary>
		private bool FindAndOpenByExtension(string folder, IOTAActionService service, string extension)
		{
			foreach (string s in Directory.GetFiles(folder))
			{
				if (String.Equals(Path.GetExtension(s), extension, StringComparison.InvariantCultureIgnoreCase))
				{
					service.OpenFile(s);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Maps the major version to a release name, e.g. 15 gives "RAD Studio XE"; 13 and any
		/// major outside 11..25 fall back to IdeName. WizardDefinitions builds its registry key
		/// from this name.
		/// </summary>
		public override string IdeNameEx
		{
			get
			{
				switch (typeof(IOTAService).Assembly.GetName().Version.Major)
				{
				case 11:
					return @"RAD Studio 2007";
				case 12:
					return @"RAD Studio 2009";
				case 14:
					return @"RAD Studio 2010";
				case 15:
					return @"RAD Studio XE";
				case 16:
					return @"RAD Studio XE2";
				case 17:
					return @"RAD Studio XE3";
				case 18:
					return @"RAD Studio XE4";
				case 19:
					return @"RAD Studio XE5";
				case 20:
					return @"RAD Studio XE6";
				case 21:
					return @"RAD Studio XE7";
				case 22:
					return @"RAD Studio XE8";
				case 23:
					return @"RAD Studio XE9";
				case 24:
					return @"RAD Studio XE10";
				case 25:
					return @"RAD Studio XE11";
				default:
					return IdeName;
				}
			}
		}

		public override int IdeVersion
		{
			get { return typeof(IOTAService).Assembly.GetName().Version.Major; }
		}


		public RadStudioIdeServices()
		{
			// Runs from the static field initializers of ProjectWizard and WizardDefinitions.
			BranoMex.Everwood.Live.Live.HostHWND = (BorlandIDE.GetService(typeof (IOTAService)) as IOTAService).ParentHandle;
			BranoMex.Everwood.Live.LiveBase.ClientName = IdeNameEx;
		}

		/// <summary>
		/// Reuses the message group with this name or adds it, brings the message view up, and adds
		/// the title to that group.
		/// </summary>
		public void ShowMessage(string groupName, string title)
		{
			var messageService = (IOTAMessageService)BorlandIDE.GetService(typeof(IOTAMessageService));
			var messageGroup = messageService.GetGroup(groupName);
			if (messageGroup == null) messageGroup = messageService.AddMessageGroup(groupName);
			messageService.ShowMessageView(messageGroup);
			messageService.AddTitleMessage(title, messageGroup);
		}

		// Method overriden to do the specific actions for IDE, in this case, BDS IDE
		public override bool OpenProjectOrSolutionFromFolder(string folder)
		{
			var actionService = (IOTAActionService)BorlandIDE.GetService(typeof(IOTAActionService));

			if (actionService == null) throw new Exception("Cannot open BDS projects yet; please wait until BDS has finished loading");

			// Group files are tried before single projects, and newer formats before older ones;
			// .groupproj and .dproj are tried only from major version 11, and the first file
			// opened ends the search.
			if ((IdeVersion >= 11) && FindAndOpenByExtension(folder, actionService, ".groupproj")) return true;
			if (FindAndOpenByExtension(folder, actionService, ".bdsgroup")) return true;
			if (FindAndOpenByExtension(folder, actionService, ".bpg")) return true;
			if ((IdeVersion >= 11) && FindAndOpenByExtension(folder, actionService, ".dproj")) return true;
			if (FindAndOpenByExtension(folder, actionService, ".bdsproj")) return true;
			if (FindAndOpenByExtension(folder, actionService, ".dpr")) return true;
			// Reached only when no known project or group file exists in the folder.
			System.Windows.Forms.MessageBox.Show(String.Format("Sorry, this sample can not be opened in {0}", IdeNameEx));
			return false;
		}

		public override void InstallAssemblyIntoPalette(Assembly assembly, String InstallPath, Action<String> OnShowMessage)
		{
			throw new NotSupportedException();
		}

		public override string IdeName
		{
			get
			{
				return "RAD Studio";
			}
		}

		public string GetIdeCode()
		{
			return "RAD";
		}

		public override bool IdeSupportsDelphiWin32
		{
			get
			{
				return true;
			}
		}

		public override bool IdeSupportsDelphiWin64
		{
			get
			{
				return false;
			}
		}

		public override bool IdeSupportsDelphiMac
		{
			get
			{
				// Mac support is reported from major version 15 and Linux support from 16.
				bool result = typeof(IOTAService).Assembly.GetName().Version.Major >= 15;
				return result;
			}
		}

		public override bool IdeSupportsDelphiLinux
		{
			get
			{
				bool result = typeof(IOTAService).Assembly.GetName().Version.Major >= 16;
				return result;
			}
		}

		public override bool IdeSupportsCppBuilderWin32
		{
			get
			{
				return true;
			}
		}

		public override bool IdeSupportsDotNet
		{
			get
			{
				return false;
			}
		}
	}
}
