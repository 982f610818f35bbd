/*
 * Orders template project items and holds the wizard's shared key, message and file-name strings.
 * Items sort by item type, then path, then by whether they are designer or resource files, and
 * finally by name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IdeBridge
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class ProjectItemComparer : IComparer<Everwood.Templates.IProjectItem>
    {
        public int Compare(Everwood.Templates.IProjectItem x, Everwood.Templates.IProjectItem y)
        {
            // Item types compare by their integer values, so lower enum values come first.
            int result = (int)x.ItemType - (int)y.ItemType;
            if (result != 0) return result;
            // Paths compare with the current culture, not ordinally.
            result = String.Compare(x.Path, y.Path);
            if (result != 0) return result;
            // IndexOf must be above zero, so a name that only starts with ".Designer" counts as
            // plain. For example, "Form1.Designer.cs" gives 5, so its flag is 1, while "Form1.cs"
            // gives -1, so its flag is 0, and Form1.cs sorts first.
            int a = x.Name.IndexOf(".Designer", StringComparison.OrdinalIgnoreCase) <= 0 ? 0 : 1;
            int b = y.Name.IndexOf(".Designer", StringComparison.OrdinalIgnoreCase) <= 0 ? 0 : 1;
            result = a - b;
            if (result != 0) return result;
            // The same rule places ".resx" names after other items that share their path.
            a = x.Name.IndexOf(".resx", StringComparison.OrdinalIgnoreCase) <= 0 ? 0 : 1;
            b = y.Name.IndexOf(".resx", StringComparison.OrdinalIgnoreCase) <= 0 ? 0 : 1;
            result = a - b;
            if (result != 0) return result;
            // The last tie-break ignores case, so "A.cs" and "a.cs" compare as equal.
            return String.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal static class WizardConstants {
        public const string KEY_WIZARD_DATA = "$wizarddata$";
        public const string KEY_SDK_PATH = "$rosdk$";
        public const string KEY_DA_PATH = "$dataabstract$";
        public const string KEY_NEW_ID = "$newid$";
        public const string KEY_ROOT_ID = "$mainprojectid$";
        public const string KEY_TARGET_FRAMEWORK_VERSION = "$targetframeworkversion$";
        public const string KEY_PROJECT_NAME = "$projectname$";
        public const string KEY_SAFE_PROJECT_NAME = "$safeprojectname$";

        public const string MESSAGE_CAPTION = "BranoMex Template Wizard";
        public const string MESSAGE_CANNOT_PROCESS_TEMPLATE = "Wizard definition for this template was not found";
        /// <summary>
        /// This message holds a {0} placeholder, so it must be formatted with one argument before
        /// it is shown.
        /// </summary>
        public const string MESSAGE_CANNOT_CREATE_PROJECT = "Wizard cannot create project for {0} subproject definition";

        public const string CONFIG_CUSTOM_PROPERTIES = "CustomProperties.config";
    }

}
