/*
 * Hosts a step-by-step wizard whose pages come from an IWizardEngine. The window shows one page
 * UserControl at a time in MainPanel, runs Back, Next, Finish and Cancel, and takes its icon,
 * title and sidebar from the engine. Pages are linked only through reflection: the window calls
 * their ApplyChanges and ValidateChanges methods if they have them. It also hands them delegates
 * to its WizardPageCallback methods through properties with matching names, so a page can navigate
 * or change the buttons itself. Every page change goes through FormAction_Step, which swaps pages
 * with a fade of MainPanel and uses fInTransition to drop further steps until the new page is in
 * place.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace BranoMex.Everwood.RadStudio.Wizard
{
    public partial class HostWindow : Window
    {
        protected const int DEFAULT_ANIMATION_DURATION = 300;

        /// <summary>
        /// Length of the opacity fade run by FormAction_Animate.
        /// </summary>
        protected static readonly Duration DefaultAnimationDuration = new Duration(TimeSpan.FromMilliseconds(300));
        protected static readonly Duration FastAnimationDuration = new Duration(TimeSpan.FromMilliseconds(150));

        /// <summary>
        /// Page currently in MainPanel; during a fade-out this already holds the page about to be
        /// shown.
        /// </summary>
        protected UserControl fWizardPageInstance;
        /// <summary>
        /// Runtime type of fWizardPageInstance, kept for reflection lookups; it is null until the
        /// first step, so validating and applying do nothing before any page exists.
        /// </summary>
        protected Type fWizardPageType;
        /// <summary>
        /// True from the start of FormAction_Step until FormAction_ShowWizardPage has placed the
        /// new page; while it is set, further Back and Next requests are dropped, e.g. a second
        /// click on Next during the 300 ms fade.
        /// </summary>
        protected bool fInTransition;

        /// <summary>
        /// Private so the window is only built with an engine; the public constructor chains here
        /// so the XAML controls exist before the engine is applied.
        /// </summary>
        private HostWindow()
        {
            InitializeComponent();
            fInTransition = false;
        }

        public HostWindow(IWizardEngine wizardEngine) : this()
        {
            // The engine must be non-null and give seekable icon and sidebar streams, because both
            // are read here at once.
            FormAction_SetWizardEngine(wizardEngine);
        }

        /// <summary>
        /// Bound by name with Delegate.CreateDelegate in FormAction_Step, so renaming it or
        /// changing its parameter breaks the page's PerformWizardAction property. Action ids: 1
        /// cancel, 2 back, 3 next, 4 finish; any other id does nothing.
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        protected void WizardPageCallback_Action(int actionId)
        {
            switch (actionId)
            {
                case 1:
                    FormAction_Finish(false);
                    break;
                case 2:
                    FormAction_Step(false);
                    break;
                case 3:
                    FormAction_Step(true);
                    break;
                case 4:
                    FormAction_Finish(true);
                    break;
            }
        }

        /// <summary>
        /// Bound by name to a page's EnableWizardButton property; button ids are 1 Cancel, 2 Back,
        /// 3 Next, 4 Finish, and others are ignored. Changes last only until the next
        /// FormAction_SetupButtonsPanel call resets the buttons.
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        protected void WizardPageCallback_Enable(int buttonId, bool enable)
        {
            switch (buttonId)
            {
                case 1:
                    CancelButton.IsEnabled = enable;
                    break;
                case 2:
                    BackButton.IsEnabled = enable;
                    break;
                case 3:
                    NextButton.IsEnabled = enable;
                    break;
                case 4:
                    FinishButton.IsEnabled = enable;
                    break;
            }
        }

        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        protected void WizardPageCallback_Show(int buttonId, bool show)
        {
            // Hidden rather than Collapsed, so the button keeps its layout slot and the other
            // buttons don't move.
            Visibility visibility = show ? Visibility.Visible : Visibility.Hidden;
            switch (buttonId)
            {
                case 1:
                    CancelButton.Visibility = visibility;
                    break;
                case 2:
                    BackButton.Visibility = visibility;
                    break;
                case 3:
                    NextButton.Visibility = visibility;
                    break;
                case 4:
                    FinishButton.Visibility = visibility;
                    break;
            }
        }

        /// <summary>
        /// Fades MainPanel's opacity from 0 to 1 or from 1 to 0 over 300 ms. The callback, if
        /// given, runs when the animation completes; this is how a page swap waits for the
        /// fade-out.
        /// </summary>
        protected void FormAction_Animate(bool fadeIn, EventHandler callbackMethod)
        {
            var animation = new DoubleAnimation();
            animation.From = fadeIn ? 0d : 1d;
            animation.To = fadeIn ? 1d : 0d;
            animation.Duration = DefaultAnimationDuration;
            animation.AutoReverse = false;

            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            Storyboard.SetTarget(animation, MainPanel);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            if (callbackMethod != null)
                animation.Completed += callbackMethod;
            storyboard.Begin();
        }

        protected void FormAction_ApplyChanges()
        {
            if (fWizardPageType == null)
                return;

            // Only a public method with this name is found; a page without one is not asked to
            // save.
            MethodInfo method = fWizardPageType.GetMethod("ApplyChanges");
            if (method != null)
                method.Invoke(fWizardPageInstance, null);
        }

        protected bool FormAction_ValidateChanges()
        {
            if (fWizardPageType == null)
                return true;

            MethodInfo method = fWizardPageType.GetMethod("ValidateChanges");
            // A missing method or a non-bool return counts as valid, so only an explicit false
            // blocks the step.
            object result = method != null ? method.Invoke(fWizardPageInstance, null) : null;
            if (result is bool)
                return (bool)result;

            return true;
        }

        /// <summary>
        /// Resets all four buttons from the engine's position and undoes any changes made by page
        /// callbacks. Example: on a middle page Back and Next show and Finish is collapsed; on the
        /// last page Next is collapsed and disabled and Finish shows.
        /// </summary>
        protected void FormAction_SetupButtonsPanel()
        {
            CancelButton.Visibility = Visibility.Visible;
            CancelButton.IsEnabled = true;

            // On the first page Back is hidden, but its enabled state is left as it was.
            if (fWizardEngine.IsFirstWizardPage)
            {
                BackButton.Visibility = Visibility.Hidden;
            }
            else
            {
                BackButton.Visibility = Visibility.Visible;
                BackButton.IsEnabled = true;
            }

            NextButton.Visibility = fWizardEngine.IsLastWizardPage ? Visibility.Collapsed : Visibility.Visible;
            NextButton.IsEnabled = !fWizardEngine.IsLastWizardPage;
            FinishButton.Visibility = fWizardEngine.IsLastWizardPage ? Visibility.Visible : Visibility.Collapsed;
            FinishButton.IsEnabled = true;
        }

        protected void FormAction_ShowWizardPage()
        {
            FormAction_SetupButtonsPanel();
            // MainPanel holds one page at a time, so the old page is removed before the new one is
            // added.
            MainPanel.Children.Clear();
            MainPanel.Children.Add(fWizardPageInstance);
            fWizardPageInstance.HorizontalAlignment = HorizontalAlignment.Stretch;
            fWizardPageInstance.VerticalAlignment = VerticalAlignment.Stretch;
            // Ends the guard set in FormAction_Step; the fade-in that may follow does not block
            // further steps.
            fInTransition = false;
        }

        protected void FormAction_Step(bool showNextPage)
        {
            if (fInTransition)
                return;

            fInTransition = true;
            // Only forward steps validate; Back skips validation but still applies the current
            // page's changes below.
            if (showNextPage && !FormAction_ValidateChanges())
            {
                fInTransition = false;
                return;
            }

            // Must run before fWizardPageInstance is replaced, because it acts on the current
            // page.
            FormAction_ApplyChanges();

            // The engine picks the next or previous page; the result must be a UserControl, or the
            // cast throws.
            fWizardPageInstance = (UserControl)(object)fWizardEngine.GetWizardPage(showNextPage);
            fWizardPageType = fWizardPageInstance.GetType();

            // Each optional property gets a delegate of its own property type bound to the
            // matching callback on this window, so the page can call back without knowing
            // HostWindow.
            PropertyInfo property = fWizardPageType.GetProperty("PerformWizardAction");
            if (property != null)
                property.SetValue(fWizardPageInstance, Delegate.CreateDelegate(property.PropertyType, this, "WizardPageCallback_Action"), null);

            property = fWizardPageType.GetProperty("EnableWizardButton");
            if (property != null)
                property.SetValue(fWizardPageInstance, Delegate.CreateDelegate(property.PropertyType, this, "WizardPageCallback_Enable"), null);

            property = fWizardPageType.GetProperty("ShowWizardButton");
            if (property != null)
                property.SetValue(fWizardPageInstance, Delegate.CreateDelegate(property.PropertyType, this, "WizardPageCallback_Show"), null);

            // If a page is already shown, the old page fades out, the completion handler places
            // the new page, and then it fades in; on the first step the panel is empty and the
            // page appears at once.
            if (MainPanel.Children.Count > 0)
            {
                FormAction_Animate(false, (sender, e) =>
                {
                    FormAction_ShowWizardPage();
                    FormAction_Animate(true, null);
                });
            }
            else
            {
                FormAction_ShowWizardPage();
            }
        }

        protected void FormAction_Finish(bool dialogResult)
        {
            // Finish validates and keeps the window open on false; Cancel skips validation but
            // still runs ApplyChanges.
            if (dialogResult && !FormAction_ValidateChanges())
                return;

            FormAction_ApplyChanges();
            // For a window opened with ShowDialog, setting DialogResult closes it, which raises
            // Window_Closing.
            DialogResult = dialogResult;
        }

        protected void FormAction_Close()
        {
            // Starts a fade-out of MainPanel; the close is not cancelled, so it goes ahead without
            // waiting for the fade.
            FormAction_Animate(false, null);
        }

        protected void FormAction_SetWizardEngine(IWizardEngine wizardEngine)
        {
            // Stored first, because FormAction_SetupButtonsPanel and FormAction_Step read it
            // later.
            fWizardEngine = wizardEngine;
            FormAction_SetWizardIcon(fWizardEngine.WizardIcon);
            FormAction_SetWizardTitle(fWizardEngine.WizardTitle);
            FormAction_SetWizardSidebar(fWizardEngine.WizardSidebar);
        }

        protected void FormAction_SetWizardIcon(Stream wizardIcon)
        {
            // Rewinds in case the stream was read before; the stream must support seeking.
            wizardIcon.Seek(0L, SeekOrigin.Begin);
            Icon = BitmapFrame.Create(wizardIcon);
        }

        protected void FormAction_SetWizardTitle(string wizardTitle)
        {
            Title = wizardTitle;
        }

        protected void FormAction_SetWizardSidebar(Stream wizardSidebar)
        {
            wizardSidebar.Seek(0L, SeekOrigin.Begin);
            // OnLoad decodes the whole image now, so the bitmap no longer needs the stream, and
            // Freeze makes it read-only.
            BitmapSource sidebar = BitmapFrame.Create(wizardSidebar, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            sidebar.Freeze();
            SidebarImage.Source = sidebar;
        }

        protected void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the first page once the window has loaded; with no page yet, the step skips
            // validating, applying and the fade.
            FormAction_Step(true);
        }

        protected void Window_Closing(object sender, CancelEventArgs e)
        {
            FormAction_Close();
        }

        protected void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            FormAction_Finish(false);
        }

        protected void BackButton_Click(object sender, RoutedEventArgs e)
        {
            FormAction_Step(false);
        }

        protected void NextButton_Click(object sender, RoutedEventArgs e)
        {
            FormAction_Step(true);
        }

        protected void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            FormAction_Finish(true);
        }
    }
}
