/*
 * Tests VisualStudioServices, built on fIde's DTE for version 15.0, in two areas. The first is
 * which solution OpenProjectOrSolutionFromFolder opens, or converts and then opens, from a folder.
 * The second is how construction copies per-user registry data from HKLM templates into HKCU. Each
 * instance gets its own temporary folder and a product name made unique with a GUID; Dispose
 * removes the folder and that product's keys from both hives. Writing under HKLM needs rights to
 * that hive. The "VisualStudio" collection runs these tests apart from the others.
 */
using System;
using System.IO;
using System.Linq;
using BranoMex.Everwood.VisualStudio;
using IdeBridge;
using Microsoft.Win32;
using VisualStudioHost;
using Xunit;

namespace Everwood.Tests.VisualStudio
{
    [Collection("VisualStudio")]
    public class VisualStudioServicesTests : IDisposable
    {
        private readonly string fFolder = Path.Combine(Path.GetTempPath(), "EverwoodVS" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The unique product name keeps this test's registry trees apart from real product keys
        /// and from other runs.
        /// </summary>
        private readonly string fProduct = "EverwoodTest" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Version "15.0" is the version whose solutions are preferred below, and it matches the
        /// VisualStudio\15.0 key of the language test.
        /// </summary>
        private readonly VisualStudioStandIn fIde = new VisualStudioStandIn("15.0", IntPtr.Zero);

        public VisualStudioServicesTests()
        {
            Directory.CreateDirectory(fFolder);
        }

        public void Dispose()
        {
            Directory.Delete(fFolder, true);
            // Passing false lets Dispose succeed for tests that never created these keys.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\BranoMex\" + fProduct, false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\BranoMex\" + fProduct, false);
        }

        private VisualStudioServices CreateServices()
        {
            // Each call builds a new instance, and construction is what copies user data, so
            // calling it twice models two later starts.
            return new VisualStudioServices(new Package(), fIde.DTE);
        }

        private string WriteSolution(string name, string text = "")
        {
            var file = Path.Combine(fFolder, name);
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void OpenProjectOrSolutionFromFolder_PrefersThisVersionsSolution()
        {
            // There are three candidates: an unversioned solution, a 2010 one and a 2017 one. The
            // 2017 file must be opened as it is and left unchanged.
            WriteSolution("Sample.sln");
            WriteSolution("Sample.2010.sln", "Format Version 11.00");
            var solution = WriteSolution("Sample.2017.sln", "Format Version 15.00 mine");

            Assert.True(CreateServices().OpenProjectOrSolutionFromFolder(fFolder));

            Assert.Equal(solution, fIde.SolutionFile);
            Assert.Equal("Format Version 15.00 mine", File.ReadAllText(solution));
        }

        [Fact]
        public void OpenProjectOrSolutionFromFolder_ConvertsA2010SolutionBeforeAnyOther()
        {
            WriteSolution("Other.sln");
            // With only a 2010 solution and an unversioned one, the 2010 file is converted into
            // Sample.2017.sln. Its format version and comment line are rewritten to 15.00 and
            // 2017, and that file is opened instead of Other.sln.
            WriteSolution("Sample.2010.sln", "Microsoft Visual Studio Solution File, Format Version 11.00\r\n# Visual Studio 2010\r\n");

            Assert.True(CreateServices().OpenProjectOrSolutionFromFolder(fFolder));

            var converted = Path.Combine(fFolder, "Sample.2017.sln");
            Assert.Equal(converted, fIde.SolutionFile);
            Assert.Equal("Microsoft Visual Studio Solution File, Format Version 15.00\r\n# Visual Studio 2017\r\n", File.ReadAllText(converted));
        }

        [Fact]
        public void OpenProjectOrSolutionFromFolder_FallsBackToAnySolution()
        {
            // With no versioned solution, any .sln is opened, and the .txt file is ignored.
            var solution = WriteSolution("Other.sln");
            WriteSolution("Readme.txt");

            Assert.True(CreateServices().OpenProjectOrSolutionFromFolder(fFolder));

            Assert.Equal(solution, fIde.SolutionFile);
        }

        [Fact]
        public void OpenProjectOrSolutionFromFolder_ReportsWhenThereIsNoSolution()
        {
            WriteSolution("Readme.txt");
            var services = CreateServices();
            var opened = true;

            // CloseWhile runs the call while closing the message boxes it raises and returns their
            // captions. Exactly one box is expected, and an empty SolutionFile shows nothing was
            // opened.
            var captions = MessageBoxes.CloseWhile(() => opened = services.OpenProjectOrSolutionFromFolder(fFolder));

            Assert.False(opened);
            Assert.Equal(new[] { "BranoMex Everwood" }, captions);
            Assert.Equal(string.Empty, fIde.SolutionFile);
        }

        [Fact]
        public void Construction_KeepsTheUsersUiLanguage()
        {
            const string GeneralKey = @"Software\Microsoft\VisualStudio\15.0\General";
            // Sets the user's UI language to 1033 as a DWORD, then expects it to be unchanged
            // after construction.
            using (var general = Registry.CurrentUser.CreateSubKey(GeneralKey))
                general.SetValue("UILanguage", 1033, RegistryValueKind.DWord);
            try
            {
                CreateServices();
                Assert.Equal(1033, Registry.CurrentUser.OpenSubKey(GeneralKey).GetValue("UILanguage"));
            }
            finally
            {
                // Only the value is removed, not the key, and false means no exception if it is
                // already gone.
                Registry.CurrentUser.OpenSubKey(GeneralKey, true).DeleteValue("UILanguage", false);
            }
        }

        [Fact]
        public void CopyUserData_CopiesOnceEverEntriesOnlyOnce()
        {
            // A OnceEver template: $path$ names the HKCU destination. The test expects $path$
            // itself not to be copied, only TabSize, with the Colors subkey copied as well.
            using (var template = Registry.LocalMachine.CreateSubKey(@"Software\BranoMex\" + fProduct + @"\UserHiveTemplates\OnceEver\Defaults\Editor"))
            {
                template.SetValue("$path$", @"Software\BranoMex\" + fProduct + @"\Editor");
                template.SetValue("TabSize", "4");
                using (var colors = template.CreateSubKey("Colors"))
                    colors.SetValue("Back", "White");
            }

            CreateServices();
            using (var editor = Registry.CurrentUser.OpenSubKey(@"Software\BranoMex\" + fProduct + @"\Editor", true))
            {
                Assert.Equal(new[] { "TabSize" }, editor.GetValueNames());
                Assert.Equal("White", editor.OpenSubKey("Colors").GetValue("Back"));
                // The user's change must survive the second construction, because OnceEver entries
                // are copied only the first time.
                editor.SetValue("TabSize", "8");
            }
            CreateServices();

            Assert.Equal("8", Registry.CurrentUser.OpenSubKey(@"Software\BranoMex\" + fProduct + @"\Editor").GetValue("TabSize"));
        }

        [Fact]
        public void CopyUserData_CopiesOnInstallEntriesWhenVersionOrDataIdChanges()
        {
            var userPath = @"Software\BranoMex\" + fProduct;
            // Writes an OnInstall template whose Version and DataID are set both on the template
            // key and inside the Product entry copied to the user path.
            Action<string, string> install = (version, dataId) =>
            {
                using (var onInstall = Registry.LocalMachine.CreateSubKey(userPath + @"\UserHiveTemplates\OnInstall"))
                using (var product = onInstall.CreateSubKey("Product"))
                {
                    onInstall.SetValue("Version", version);
                    onInstall.SetValue("DataID", dataId);
                    product.SetValue("$path$", userPath);
                    product.SetValue("Version", version);
                    product.SetValue("DataID", dataId);
                    product.SetValue("Server", "localhost");
                }
            };
            Func<string> server = () => (string)Registry.CurrentUser.OpenSubKey(userPath).GetValue("Server");
            Action<string> userSets = value => Registry.CurrentUser.OpenSubKey(userPath, true).SetValue("Server", value);

            // The steps are: the first install copies; a user change survives a restart with the
            // same version and DataID; DataID A→B copies again over the change; and version
            // 1.0→1.1 with DataID B unchanged also copies again.
            install("1.0", "A");
            CreateServices();
            Assert.Equal("localhost", server());

            userSets("mine");
            CreateServices();
            Assert.Equal("mine", server());

            install("1.0", "B");
            CreateServices();
            Assert.Equal("localhost", server());

            userSets("mine");
            install("1.1", "B");
            CreateServices();
            Assert.Equal("localhost", server());
        }
    }
}
