/*
 * Tests that Wizard.RunStarted cancels when the wizard data asks for a template id that no
 * registered definition has. The constructor creates a template folder whose
 * App/_templateinfo/App.config declares id EW.App, and it registers that folder under a unique
 * value name in the template engine's HKLM key. Dispose removes the value and the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BranoMex.Everwood.VisualStudio;
using Microsoft.VisualStudio.TemplateWizard;
using Microsoft.Win32;
using VisualStudioHost;
using Xunit;

namespace Everwood.Tests.VisualStudio
{
    [Collection("VisualStudio")]
    public class WizardTests : IDisposable
    {
        /// <summary>
        /// The key is shared; each instance adds only its own uniquely named value, so removing
        /// that value leaves other entries alone.
        /// </summary>
        private const string TemplateEngineKey = @"SOFTWARE\BranoMex\Everwood\Template Engine\Visual Studio 2017";
        private readonly string fFolder = Path.Combine(Path.GetTempPath(), "EverwoodVS" + Guid.NewGuid().ToString("N"));
        private readonly string fValueName = "EverwoodTest" + Guid.NewGuid().ToString("N");

        public WizardTests()
        {
            Directory.CreateDirectory(Path.Combine(fFolder, "App", "_templateinfo"));
            File.WriteAllText(Path.Combine(fFolder, "App", "_templateinfo", "App.config"),
                "<Template><Id>EW.App</Id><Name>App</Name><DefaultName>App</DefaultName></Template>");
            using (var key = Registry.LocalMachine.CreateSubKey(TemplateEngineKey))
                key.SetValue(fValueName, fFolder);
        }

        public void Dispose()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(TemplateEngineKey, true))
                key.DeleteValue(fValueName, false);
            Directory.Delete(fFolder, true);
        }

        [Fact]
        public void RunStarted_CancelsWhenNoDefinitionMatchesTheTemplate()
        {
            var ide = new VisualStudioStandIn("15.0", IntPtr.Zero);
            // $wizarddata$ asks for EW.Missing, which differs from the EW.App definition written
            // by the constructor, so no definition matches.
            var replacements = new Dictionary<string, string>
            {
                { "$projectname$", "Shop" },
                { "$safeprojectname$", "Shop" },
                { "$targetframeworkversion$", "4.8" },
                { "$wizarddata$", "<Settings><TemplateId>EW.Missing</TemplateId></Settings>" }
            };
            Exception error = null;

            // Record.Exception catches the throw inside the action, so CloseWhile still finishes
            // closing the message boxes and returns their captions. One box and a
            // WizardCancelledException are expected.
            var captions = MessageBoxes.CloseWhile(() => error = Record.Exception(() =>
                new Wizard().RunStarted(ide.DTE, replacements, WizardRunKind.AsNewProject, new object[0])));

            Assert.IsType<WizardCancelledException>(error);
            Assert.Equal(new[] { "BranoMex Template Wizard" }, captions);
        }
    }
}
