/*
 * Tests the plug-in's RAD Studio side against the shared FakeIde. Each test writes template
 * definitions or sample files into its own temporary folder; two of them also register a folder in
 * HKEY_LOCAL_MACHINE. The tests then call registration, the generators, the IDE services or the
 * welcome form, and check the files written and what the fake recorded. The constructor and
 * Dispose reset the fake's group and opened lists, delete the folder and remove the template
 * registry value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BranoMex.Everwood;
using BranoMex.Everwood.RadStudio;
using Castle.DynamicProxy;
using Everwood.Templates;
using Microsoft.Win32;
using Xunit;

namespace Everwood.Tests.Ide
{
    /// <summary>
    /// xUnit runs tests that share a collection name one after another, so two of them never change
    /// the one FakeIde or the registry keys at the same time.
    /// </summary>
    [Collection("Ide")]
    public class IdeTests : IDisposable
    {
        private const string TemplateEngineKey = @"SOFTWARE\BranoMex\Everwood\Template Engine\RAD Studio XE10";
        private const string ValueName = "Everwood.Tests";

        private readonly FakeIde fIde = FakeIde.Instance;
        private readonly string fFolder = Path.Combine(Path.GetTempPath(), "EverwoodIde" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit builds a new instance for each test, so each one gets a fresh folder; Wizards and
        /// Messages are not cleared here, and the registration test clears Wizards itself.
        /// </summary>
        public IdeTests()
        {
            Directory.CreateDirectory(fFolder);
            fIde.Group = null;
            fIde.OpenedFiles.Clear();
            fIde.OpenedProjects.Clear();
        }

        /// <summary>
        /// Opening the key gives null when it was never created, and DeleteValue with false ignores
        /// a missing value, so this cleanup also runs after tests that never touch the registry.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(fFolder, true);
            using (var key = Registry.LocalMachine.OpenSubKey(TemplateEngineKey, true))
                key?.DeleteValue(ValueName, false);
        }

        private string Write(string relativePath, string text)
        {
            var file = Path.Combine(fFolder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// For example, Definition("EW.T.B", "Too new", "&lt;MinVersion&gt;25&lt;/MinVersion&gt;")
        /// gives &lt;Template&gt;&lt;Id&gt;EW.T.B&lt;/Id&gt;&lt;Name&gt;Too
        /// new&lt;/Name&gt;&lt;CategoryName&gt;Tests&lt;/CategoryName&gt;&lt;MinVersion&gt;25&lt;/MinVersion&gt;&lt;/Template&gt;;
        /// a null id leaves out the Id element.
        /// </summary>
        private static string Definition(string id, string name, string extra = "")
        {
            return "<Template>" + (id == null ? "" : "<Id>" + id + "</Id>") + "<Name>" + name + "</Name><CategoryName>Tests</CategoryName>" + extra + "</Template>";
        }

        /// <summary>
        /// The template id must be set before LoadWizard searches the folders, and the settings are
        /// finalized before a test reads Replacements or runs a generator.
        /// </summary>
        private static IWizardEngine LoadEngine(string templateId, string folder, IDictionary<string, string> settings = null)
        {
            var engine = WizardBase.Create(settings ?? new Dictionary<string, string>());
            engine.TemplateSettings["TemplateId"] = templateId;
            Assert.True(engine.LoadWizard(new[] { folder }));
            engine.FinalizeProjectSettings();
            return engine;
        }

        /// <summary>
        /// Keeps the settings whose key is wrapped in dollar signs; the length check drops "$" and
        /// "$$", which pass both StartsWith and EndsWith.
        /// </summary>
        private static IDictionary<string, string> Replacements(IWizardEngine engine)
        {
            return engine.TemplateSettings.Where(s => s.Key.Length >= 3 && s.Key.StartsWith("$") && s.Key.EndsWith("$")).ToDictionary(s => s.Key, s => s.Value);
        }

        [Fact]
        public void IDERegister_AddsTheWizardsOfTheRegisteredDefinitionsForThisVersion()
        {
            // Only A is expected, which holds when the version IDERegister compares against is 24:
            // A's bounds of 24 to 24 admit it, B needs at least 25, C allows at most 23, and D has
            // no Id.
            Write(@"Defs/A/_templateinfo/A.config", Definition("EW.T.A", "Both bounds", "<MinVersion>24</MinVersion><MaxVersion>24</MaxVersion>"));
            Write(@"Defs/B/_templateinfo/B.config", Definition("EW.T.B", "Too new", "<MinVersion>25</MinVersion>"));
            Write(@"Defs/C/_templateinfo/C.config", Definition("EW.T.C", "Too old", "<MaxVersion>23</MaxVersion>"));
            Write(@"Defs/D/_templateinfo/D.config", Definition(null, "Missing Id"));
            using (var key = Registry.LocalMachine.CreateSubKey(TemplateEngineKey))
                key.SetValue(ValueName, Path.Combine(fFolder, "Defs"));
            fIde.Wizards.Clear();
            // Handlers from earlier tests stay counted on the shared fake, so exactly one new Idle
            // subscription is checked against the count taken before the call.
            var idleHandlers = fIde.IdleHandlers;

            Register.IDERegister();

            // Wizards with other ids are ignored, so any that IDERegister adds beyond these
            // definitions don't affect the result.
            Assert.Equal(new[] { "EW.T.A" }, fIde.Wizards.Select(w => w.IDString).Where(id => id.StartsWith("EW.T.")));
            Assert.DoesNotContain(fIde.Wizards, w => w.Name == "Missing Id");
            Assert.Equal(idleHandlers + 1, fIde.IdleHandlers);
        }

        [Fact]
        public void ApplicationGenerator_WritesTheTemplateTreeWithSubprojectsAndOpensTheRootProject()
        {
            var templates = Path.Combine(fFolder, "Templates");
            Write(@"Templates/App/_templateinfo/App.config", Definition("EW.T.App", "App", "<DefaultName>Demo App</DefaultName>"));
            // A file under _templateinfo/Server is expected at the root of the output as a
            // subproject, while the _templateinfo folder itself is not copied.
            Write(@"Templates/App/_templateinfo/Server/$safename$Server.dpr", "program $safename$Server;");
            // With DefaultName "Demo App", $safename$ becomes Demo_App and $name$ becomes Demo
            // App; $unknown$ has no value and is left as it is.
            Write(@"Templates/App/$safename$.dpr", "program $safename$; // $unknown$");
            Write(@"Templates/App/Src/Unit1.pas", "unit Unit1; // $name$");
            // The binary file must come out byte for byte, with no parameter replaced in it.
            var binary = new byte[] { 36, 110, 97, 109, 101, 36, 0, 1 };
            File.WriteAllBytes(Path.Combine(templates, "App", "Src", "logo.bin"), binary);
            var output = Path.Combine(fFolder, "Out");
            var engine = LoadEngine("EW.T.App", templates, new Dictionary<string, string> { { "$location$", output } });
            // An id that no definition in the folder carries makes LoadWizard return false.
            Assert.False(WizardBase.Create(new Dictionary<string, string> { { "TemplateId", "EW.T.None" } }).LoadWizard(new[] { templates }));

            var generator = new ApplicationGenerator("Tests", engine, new RadStudioIdeServices(), new StorageService());
            generator.PrepareGenerator();
            Assert.True(generator.CreateProject(Replacements(engine)));
            generator.FinalizeGenerator();

            Assert.Equal("program Demo_App; // $unknown$", File.ReadAllText(Path.Combine(output, "Demo_App.dpr")));
            Assert.Equal("unit Unit1; // Demo App", File.ReadAllText(Path.Combine(output, "Src", "Unit1.pas")));
            Assert.Equal(binary, File.ReadAllBytes(Path.Combine(output, "Src", "logo.bin")));
            Assert.Equal("program Demo_AppServer;", File.ReadAllText(Path.Combine(output, "Demo_AppServer.dpr")));
            Assert.False(Directory.Exists(Path.Combine(output, "_templateinfo")));
            Assert.Equal(new[] { Path.Combine(output, "Demo_App.dpr") }, fIde.OpenedProjects);
        }

        [Fact]
        public void ApplicationGenerator_GoesOnWhenTheEngineGivesNoItems()
        {
            // An engine that answers null for every list, as IWizardEngine allows.
            var engine = new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IWizardEngine>(new NullAnswers());
            var output = Path.Combine(fFolder, "Out");

            var generator = new ApplicationGenerator("Tests", engine, new RadStudioIdeServices(), new StorageService());

            // Even with nothing to write, CreateProject reports success and creates the $location$
            // folder.
            Assert.True(generator.CreateProject(new Dictionary<string, string> { { "$location$", output } }));
            Assert.True(Directory.Exists(output));
        }

        /// <summary>
        /// Sets no return value, so calls on the proxy that return a reference type give null.
        /// </summary>
        private sealed class NullAnswers : IInterceptor
        {
            public void Intercept(IInvocation invocation) { }
        }

        [Fact]
        public void WizardProjectGenerator_PicksTheFreeCounterAndPlacesTheFormUnderItsUnit()
        {
            var templates = Path.Combine(fFolder, "Templates");
            Write(@"Templates/Mod/_templateinfo/Mod.config", Definition("EW.T.Mod", "Unit", "<Kind>Module</Kind>"));
            // Unit.pas and Unit1.pas already exist, so $counter$ becomes 2 and the files are
            // written as Unit2.pas and Unit2.dfm.
            Write(@"Templates/Mod/Unit$counter$.pas", "unit Unit$counter$;");
            Write(@"Templates/Mod/Unit$counter$.dfm", "object Form$counter$: TForm end");
            var project = new FakeProject(Write(@"Project/Project1.dproj", ""));
            Write(@"Project/Unit.pas", "");
            Write(@"Project/Unit1.pas", "");
            // The generator reaches this project as the main group's active project and adds the
            // files to it.
            fIde.Group = project;
            var engine = LoadEngine("EW.T.Mod", templates);

            var generator = new WizardProjectGenerator("Tests", engine, new RadStudioIdeServices(), new StorageService());
            generator.PrepareGenerator();
            Assert.True(generator.CreateProject(Replacements(engine)));

            var unit = Path.Combine(fFolder, "Project", "Unit2.pas");
            // The form is added with its unit's bare file name as its parent, which FakeProject
            // records as "... under Unit2.pas".
            Assert.Equal(new[] { unit, Path.Combine(fFolder, "Project", "Unit2.dfm") + " under Unit2.pas" }, project.Added);
            Assert.Equal("unit Unit2;", File.ReadAllText(unit));
        }

        [Fact]
        public void WizardProjectGenerator_RequiresAnOpenProject()
        {
            // The constructor left fIde.Group null, so no project is open when PrepareGenerator
            // runs.
            var generator = new WizardProjectGenerator("Tests", WizardBase.Create(new Dictionary<string, string>()), new RadStudioIdeServices(), new StorageService());

            var error = Assert.Throws<WizardException>(() => generator.PrepareGenerator());

            Assert.Equal("To run successfull this Wizard requires an open project", error.Message);
        }

        [Fact]
        public void OpenProjectOrSolutionFromFolder_OpensGroupsBeforeProjectsAndNewerFormatsFirst()
        {
            var services = new RadStudioIdeServices();
            // The list is in the expected order; each round deletes the file just opened, so the
            // next call has to pick the next extension.
            var extensions = new[] { ".groupproj", ".bdsgroup", ".bpg", ".dproj", ".bdsproj", ".dpr" };
            foreach (var extension in extensions)
                Write("Sample" + extension, "");

            foreach (var extension in extensions)
            {
                var file = Path.Combine(fFolder, "Sample" + extension);
                Assert.True(services.OpenProjectOrSolutionFromFolder(fFolder));
                Assert.Equal(file, fIde.OpenedFiles.Last());
                File.Delete(file);
            }
        }

        [Fact]
        public void OpenProjectOrSolutionFromFolder_SaysSorryWhenNothingFits()
        {
            Write("Readme.txt", "");
            var opened = true;

            // The message box would block the test, so MessageBoxes closes it and records its
            // caption.
            var captions = MessageBoxes.CloseWhile(() => opened = new RadStudioIdeServices().OpenProjectOrSolutionFromFolder(fFolder));

            Assert.False(opened);
            // One message box, shown without a caption.
            Assert.Equal(new[] { "" }, captions);
            Assert.Empty(fIde.OpenedFiles);
        }

        [Fact]
        public void WelcomeForm_PassesOverASampleWhoseFolderIsGone()
        {
            const string SamplesKey = @"SOFTWARE\BranoMex\Everwood\Samples\RAD Studio XE10";
            Write("Sample.groupproj", "");
            // Both values name sample folders, the second one a folder that doesn't exist; only
            // the first is expected in the list.
            using (var key = Registry.LocalMachine.CreateSubKey(SamplesKey))
            {
                key.SetValue(ValueName, fFolder);
                key.SetValue(ValueName + ".Stale", Path.Combine(fFolder, "Gone"));
            }
            try
            {
                // Items are filtered by ValueName so that other samples registered on the machine
                // don't affect the check.
                using (var welcome = new WelcomeForm(new RadStudioIdeServices()))
                    Assert.Equal(new object[] { ValueName }, welcome.Controls.OfType<System.Windows.Forms.ListBox>().Single().Items.Cast<object>().Where(item => item.ToString().StartsWith(ValueName)));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKey(SamplesKey, false);
            }
        }

        [Fact]
        public void WizardEngine_LicenceCheckDoesNotPassWithoutALicence()
        {
            var engine = WizardBase.Create(new Dictionary<string, string> { { "IdeCode", "RAD" } });
            // Record.Exception catches whatever CheckLicense throws, so passed stays false both
            // when the call throws and when it returns false.
            var passed = false;

            // Without WPF (under Mono) the licence dialogs cannot load, which refuses as well.
            Record.Exception(() => passed = engine.CheckLicense());

            Assert.False(passed);
        }
    }
}
