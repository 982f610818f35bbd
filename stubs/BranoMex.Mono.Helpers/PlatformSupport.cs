// Stand-in for the maker's helper library BranoMex.Mono.Helpers (platform detection and Mac folders),
// which can't be had. Holds only the members the licensing engine calls.
namespace BranoMex.Mono.Helpers
{
    using System;
    using System.IO;

    public enum Platforms
    {
        Windows,
        Unix,
        Mac
    }

    public enum MacDomains
    {
        kUserDomain
    }

    public enum MacFolderTypes
    {
        kApplicationSupportFolderType
    }

    public static class PlatformSupport
    {
        /// <summary>
        /// Mono reports macOS as Unix, so a Unix system that has the Mac system folders counts as Mac.
        /// </summary>
        public static Platforms Platform
        {
            get
            {
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.MacOSX:
                        return Platforms.Mac;
                    case PlatformID.Unix:
                        return (Directory.Exists("/System/Library/CoreServices") && Directory.Exists("/Applications")) ? Platforms.Mac : Platforms.Unix;
                    default:
                        return Platforms.Windows;
                }
            }
        }
    }

    public static class MacFolders
    {
        /// <summary>
        /// The user domain's folders live under the home folder's Library (~/Library/Application Support).
        /// </summary>
        public static string GetFolder(MacDomains aDomain, MacFolderTypes aType)
        {
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Library"), "Application Support");
        }
    }
}
