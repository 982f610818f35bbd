using System;
using System.Runtime.Serialization;
using BranoMex.Everwood;

namespace Everwood.Templates
{
    /// <summary>
    /// A wizard step failed; the message, when there is one, is shown to the user.
    /// </summary>
    [Serializable]
    public class WizardException : Exception
    {
        public WizardException()
        {
        }

        public WizardException(string message) : base(message)
        {
        }

        public WizardException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected WizardException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// What the project generators share: the loaded engine and the file system.
    /// </summary>
    internal abstract class ProjectWizardBase
    {
        protected IWizardEngine fWizardEngine;
        protected IStorageService fStorageService;
    }

    internal sealed partial class ApplicationGenerator : ProjectWizardBase
    {
    }

    static partial class WizardDefinitions
    {
        private static readonly IStorageService fStorageService = new StorageService();
        private static readonly IRegistryService fRegistryService = new RegistryService();
    }

    public static partial class BitmapLoader
    {
        /// <summary>
        /// The bitmaps are resources of this plug-in's own file.
        /// </summary>
        private static string GetRecourceDllName()
        {
            return fResourceDllName ?? (fResourceDllName = typeof(BitmapLoader).Assembly.Location);
        }
    }
}
