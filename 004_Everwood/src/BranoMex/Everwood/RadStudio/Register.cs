/*
 * Registers the plug-in with the IDE. IDERegister adds the gallery wizards from WizardDefinitions
 * and subscribes to the idle notifier. The first idle event then runs a one-time set-up: it
 * initialises the IDE services and the add-in manager, adds a Help menu entry and shows the
 * welcome form.
 */
using System;
using System.Reflection;
using Borland.Studio.ToolsAPI;

namespace BranoMex.Everwood.RadStudio
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public static class Register
    {
        /// <summary>
        /// Set on the first idle call, so the set-up runs only once even if another idle event
        /// still arrives.
        /// </summary>
        private static bool fIdleCalled = false;

        /// <summary>
        /// The package's registration entry, which the IDE calls when it loads the plug-in: the
        /// gallery wizards of the registered template definitions, then the first-idle set-up.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public static void IDERegister()
        {
            var wizardService = (IOTAWizardService)BorlandIDE.GetService(typeof(IOTAWizardService));
            foreach (var wizard in global::Everwood.Templates.WizardDefinitions.Execute())
                wizardService.AddWizard(wizard);

            var idleNotifier = (IOTAIdleNotifier)BorlandIDE.GetService(typeof(IOTAIdleNotifier));
            idleNotifier.Idle += OnIdeIdle;
        }

        private static void OnIdeIdle(object sender, EventArgs e)
        {
            var idleNotifier = (IOTAIdleNotifier)BorlandIDE.GetService(typeof(IOTAIdleNotifier));
            // Unsubscribes on the first idle event, so the set-up runs when the IDE first goes
            // idle and not on every idle cycle.
            idleNotifier.Idle -= OnIdeIdle;

            if (fIdleCalled)
                return;

            fIdleCalled = true;
            // The steps run in a fixed order ending with the welcome form, which gets false here
            // and true from the menu item.
            IdeServices.Instance.Initialized();
            IdeServices.Instance.InitializeAddinManager();
            RegisterEverwoodMenu();
            IdeServices.Instance.ShowWelcomeForm(false);
        }

        private static void RegisterEverwoodMenu()
        {
            // Menu failures are swallowed, so the welcome form below is still shown.
            try
            {
                var menuService = (IOTAMainMenuService)BorlandIDE.GetService(typeof(IOTAMainMenuService));
                // Adds the welcome entry and then a separator, both placed before the item named
                // HelpAboutItem.
                IOTAMenuItem welcomeItem = menuService.AddMenuItem("HelpAboutItem", OTAMenuItemLocation.otamlBefore, "EverwoodSeparaWelcomeForm", "Show BranoMex Everwood™  Welcome Screen");
                menuService.AddMenuItem("HelpAboutItem", OTAMenuItemLocation.otamlBefore, "EverwoodSeparatorDown", "-");
                welcomeItem.Enabled = true;
                welcomeItem.Executed += (sender, e) => IdeServices.Instance.ShowWelcomeForm(true);
            }
            catch (Exception)
            {
            }
        }
    }
}
