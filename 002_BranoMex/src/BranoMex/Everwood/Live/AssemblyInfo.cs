using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("BranoMex.Everwood.LicenseManager")]
[assembly: InternalsVisibleTo("Everwood.Tests")]
[assembly: InternalsVisibleTo("LicensingStatus")]
