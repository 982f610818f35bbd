/*
 * Shows a simple caption-and-message window. ShowMessage creates the form, SetMessage fills its
 * two text blocks and then passes the window to Licensing.LicenseDownloader.ShowLicenseWindow, and
 * the OK button closes it. The constructor loads the markup, and Connect attaches the named text
 * blocks and the OK button's click handler as the elements are created.
 */
namespace BranoMex.Everwood.Live
{
    using BranoMex.Everwood;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Threading;

    [System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class MessageForm : Window, IComponentConnector
    {
        /// <summary>
        /// Set once the markup is loaded so that InitializeComponent does not load it a second
        /// time. Connect also sets it for any connection id it does not recognise.
        /// </summary>
        private bool _contentLoaded;
        internal TextBlock CaptionText;
        internal TextBlock MessageText;

        private void OkClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public MessageForm()
        {
            Type info = base.GetType();
            AssemblyName assemblyName = info.Assembly.GetName();
            // Loads the markup from a resource path that includes the version. For example,
            // assembly A at version V gives /A;vV;component/MessageForm.xaml.
            Application.LoadComponent(this, new Uri(string.Format("/{0};v{1};component{2}/{3}.xaml", new object[] { assemblyName.Name, assemblyName.Version, string.Empty, "MessageForm" }), UriKind.Relative));
            this.InitializeComponent();
        }

        public void SetMessage(string aCaption, string aMessage)
        {
            this.CaptionText.Text = aCaption;
            this.MessageText.Text = aMessage;
            // Both texts are set before the window is handed over, so they are in place when it is
            // shown.
            Licensing.LicenseDownloader.ShowLicenseWindow(this, true);
        }

        public static void ShowMessage(string aCaption, string aMessage)
        {
            // Each call builds a new form and keeps no reference to it, so the caller can neither
            // close it nor read a result.
            BranoMex.Everwood.Live.MessageForm form = new BranoMex.Everwood.Live.MessageForm();
            form.SetMessage(aCaption, aMessage);
        }

        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // The ids must match the ones compiled into the markup: 1 and 2 are the caption and
            // message blocks, and 3 is the OK button.
            if (connectionId == 1)
            {
                this.CaptionText = (TextBlock) target;
            }
            else if (connectionId == 2)
            {
                this.MessageText = (TextBlock) target;
            }
            else if (connectionId == 3)
            {
                ((Button) target).Click += new RoutedEventHandler(this.OkClick);
            }
            else
            {
                this._contentLoaded = true;
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Uri resourceLocator = new Uri("/BranoMex.Everwood.Live;component/messageform.xaml", UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }
    }
}
