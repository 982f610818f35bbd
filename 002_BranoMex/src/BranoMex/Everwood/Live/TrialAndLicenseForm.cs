/*
 * Asks the user how a product should be licensed and records the choice. ShowProduct stores the
 * product and the current account name and picks one of six intro texts. It shows or hides each
 * option from the product's trial and license flags and the login state, then passes the window to
 * Licensing.LicenseDownloader.ShowLicenseWindow. Each option handler stores a
 * Licensing.PriorityLevel and closes the window, and callers read that value with GetChoice. The
 * form is its own DataContext, so its public properties can supply the product and the account
 * name to bindings.
 */
namespace BranoMex.Everwood.Live
{
    using BranoMex.Everwood;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;

    [System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class TrialAndLicenseForm : Window, IComponentConnector
    {
        /// <summary>
        /// Null until ShowProduct or SetProduct runs. The Product properties below dereference it,
        /// so they must not be read before then.
        /// </summary>
        private LicensedProduct Product_;
        private bool _contentLoaded;
        internal TextBlock IntroNoTrial;
        internal TextBlock IntroTrial;
        internal TextBlock IntroTrialCapable;
        internal TextBlock IntroLicenseExpired;
        internal TextBlock IntroBetaExpired;
        internal TextBlock IntroNetworkLicense;
        internal TextBlock IntroNetworkLicense2;
        internal StackPanel Options;
        internal TextBlock OptionTrialUnexpired;
        internal TextBlock OptionTrialExpired;
        internal TextBlock OptionEmbarcaderoSerial;
        internal TextBlock OptionSignIn;
        internal TextBlock OptionRedownload;
        internal TextBlock LoginOk;
        internal TextBlock LoginFailed;
        internal TextBlock OptionImportFromFile;
        internal TextBlock OptionShopBuy;
        internal TextBlock OptionShopRenew;
        internal Button CancelButton;
        internal Button TrialButton;
        internal TextBlock OutroTrial;
        internal TextBlock LicenseServer;
        /// <summary>
        /// A copy of Live.AccountUsername taken when ShowProduct runs. Later changes to the account
        /// are not seen until ShowProduct is called again.
        /// </summary>
        private string DynamicAccountUsername_;
        /// <summary>
        /// The user's choice. If the window closes other than through an option handler, the value
        /// is unchanged: the enum default, or whatever SetChoice last stored.
        /// </summary>
        private Licensing.PriorityLevel ParentUserAction_;

        private Visibility VisibilityFromBool(bool aVisible)
        {
            return (aVisible ? Visibility.Visible : Visibility.Collapsed);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Passes the link's target address to Process.Start. Unlike the other handlers, it
            // leaves the form open and records no choice.
            Process.Start(((Hyperlink) sender).NavigateUri.ToString());
        }

        private void ContinueAsTrial_Click(object sender, RoutedEventArgs e)
        {
            // Each option handler stores its choice before closing, so GetChoice returns that
            // choice once the window is gone.
            this.ParentUserAction_ = Licensing.PriorityLevel.Trial;
            this.Close();
        }

        private void ActivateEmbarcaderoSerial_Click(object sender, RoutedEventArgs e)
        {
            this.ParentUserAction_ = Licensing.PriorityLevel.EmbarcaderoSerial;
            this.Close();
        }

        private void SignIn_Click(object sender, RoutedEventArgs e)
        {
            this.ParentUserAction_ = Licensing.PriorityLevel.SignIn;
            this.Close();
        }

        private void Redownload_Click(object sender, RoutedEventArgs e)
        {
            this.ParentUserAction_ = Licensing.PriorityLevel.Redownload;
            this.Close();
        }

        private void LicenseServer_Click(object sender, RoutedEventArgs e)
        {
            LicenseServerConfigForm configForm = new LicenseServerConfigForm();
            try
            {
                // ShowDialog returns false or null when the configuration is not confirmed.
                // GetValueOrDefault maps both to false, and this form then stays open.
                if (configForm.ShowDialog().GetValueOrDefault())
                {
                    this.ParentUserAction_ = Licensing.PriorityLevel.LicenseServer;
                    this.Close();
                }
            }
            finally
            {
                // Disposes the configuration form only if it implements IDisposable. This also
                // runs when ShowDialog throws.
                IDisposable disposable = (object) configForm as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        private void ImportFromFile_Click(object sender, RoutedEventArgs e)
        {
            this.ParentUserAction_ = Licensing.PriorityLevel.ImportFromFile;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.ParentUserAction_ = Licensing.PriorityLevel.Cancel;
            this.Close();
        }

        public TrialAndLicenseForm()
        {
            Type info = base.GetType();
            AssemblyName assemblyName = info.Assembly.GetName();
            Application.LoadComponent(this, new Uri(string.Format("/{0};v{1};component{2}/{3}.xaml", new object[] { assemblyName.Name, assemblyName.Version, string.Empty, "TrialAndLicenseForm" }), UriKind.Relative));
            this.InitializeComponent();
        }

        public void ShowProduct(LicensedProduct coProduct, bool aExpiredBeta = false)
        {
            this.Product_ = coProduct;
            this.DynamicAccountUsername_ = BranoMex.Everwood.Live.Live.AccountUsername;
            // Lets bindings resolve against this form's own properties, such as ProductName and
            // ProductTrialDaysLeft.
            this.DataContext = this;
            // The checks run in order and the first match wins: 6 for a license server, 4 when the
            // build is newer than the subscription, 3 for a product that is not a trial, 1 for a
            // trial with CouldBeTrial 1 that has not expired, 2 for the same with CouldBeTrial -1,
            // 5 when the expired-beta flag is set, and otherwise 3. For example, a trial with
            // CouldBeTrial 0 gets 3, or 5 if aExpiredBeta is true. With a license server or a
            // product that is not a trial, aExpiredBeta has no effect.
            int state;
            if (Licensing.LicenseManager2.HasLicenseServer())
            {
                state = 6;
            }
            else if (coProduct.LicenseBuildNewerThanSubscription)
            {
                state = 4;
            }
            else if (!coProduct.Trial)
            {
                state = 3;
            }
            else if ((coProduct.CouldBeTrial == 1) && !coProduct.TrialExpired)
            {
                state = 1;
            }
            else if ((coProduct.CouldBeTrial == -1) && !coProduct.TrialExpired)
            {
                state = 2;
            }
            else if (aExpiredBeta)
            {
                state = 5;
            }
            else
            {
                state = 3;
            }
            // States 1 to 5 each show exactly one intro text, while state 6 shows both
            // network-license texts.
            this.IntroTrial.Visibility = this.VisibilityFromBool(state == 1);
            this.IntroTrialCapable.Visibility = this.VisibilityFromBool(state == 2);
            this.IntroNoTrial.Visibility = this.VisibilityFromBool(state == 3);
            this.IntroLicenseExpired.Visibility = this.VisibilityFromBool(state == 4);
            this.IntroBetaExpired.Visibility = this.VisibilityFromBool(state == 5);
            this.IntroNetworkLicense.Visibility = this.VisibilityFromBool(state == 6);
            this.IntroNetworkLicense2.Visibility = this.VisibilityFromBool(state == 6);
            // A trial is offered only when the build is covered by the subscription, CouldBeTrial
            // is non-zero and the trial has not expired.
            bool canTrial = (!coProduct.LicenseBuildNewerThanSubscription && (coProduct.CouldBeTrial != 0)) && !coProduct.TrialExpired;
            // States 5 and 6 hide the trial even when canTrial is true. For example, with a
            // license server, an unexpired product that can be trialled gets no trial button.
            this.TrialButton.Visibility = this.VisibilityFromBool(canTrial && (state != 5) && (state != 6));
            // Cancel is shown exactly when the trial button is hidden, so exactly one of the two
            // buttons is visible.
            this.CancelButton.Visibility = this.VisibilityFromBool(this.TrialButton.Visibility != Visibility.Visible);
            this.OptionTrialUnexpired.Visibility = this.VisibilityFromBool(canTrial && (state != 5) && (state != 6));
            // Uses the same conditions as the unexpired trial option except that the trial has
            // expired, so at most one of the two trial options is visible.
            this.OptionTrialExpired.Visibility = this.VisibilityFromBool(((!coProduct.LicenseBuildNewerThanSubscription && (coProduct.CouldBeTrial != 0)) && coProduct.TrialExpired) && (state != 5) && (state != 6));
            // Shown only for products that accept this kind of serial number and also pass
            // Licensing.LicenseChecker.HasSanctuary.
            this.OptionEmbarcaderoSerial.Visibility = this.VisibilityFromBool(coProduct.AcceptsEmbarcaderoSerialNumber && Licensing.LicenseChecker.HasSanctuary(coProduct));
            // A null or empty account name counts as signed out. Sign-in is offered in that case
            // and redownload otherwise, so exactly one of the two is shown.
            this.OptionSignIn.Visibility = this.VisibilityFromBool((this.DynamicAccountUsername_ == null) || (this.DynamicAccountUsername_.Length == 0));
            this.OptionRedownload.Visibility = this.VisibilityFromBool((this.DynamicAccountUsername_ != null) && (this.DynamicAccountUsername_.Length > 0));
            // When there is an account name, LoginOk shows if Live.AccountToken is non-empty and
            // LoginFailed shows if it is null or empty. Without an account name, neither shows.
            this.LoginOk.Visibility = this.VisibilityFromBool(((this.DynamicAccountUsername_ != null) && (this.DynamicAccountUsername_.Length > 0)) && (BranoMex.Everwood.Live.Live.AccountToken != null) && (BranoMex.Everwood.Live.Live.AccountToken.Length > 0));
            this.LoginFailed.Visibility = this.VisibilityFromBool(((this.DynamicAccountUsername_ != null) && (this.DynamicAccountUsername_.Length > 0)) && ((BranoMex.Everwood.Live.Live.AccountToken == null) || (BranoMex.Everwood.Live.Live.AccountToken.Length == 0)));
            this.OptionImportFromFile.Visibility = this.VisibilityFromBool(true);
            // Buy is offered for unlicensed products, and renew only for licensed products whose
            // subscription has expired, so the two never show together.
            this.OptionShopBuy.Visibility = this.VisibilityFromBool(!coProduct.Licensed);
            this.OptionShopRenew.Visibility = this.VisibilityFromBool(coProduct.Licensed && coProduct.LicenseSubscriptionExpired);
            // Every visibility is set before the window is handed over, so the options are correct
            // when it is shown.
            Licensing.LicenseDownloader.ShowLicenseWindow(this, true);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            // Creates a delegate of the given type bound to the instance method of this form with
            // the given name, found by name at run time.
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // The ids must match those compiled into the markup. Several links share handlers: ids
            // 16, 20 and 22 all choose sign-in, while 12, 26, 28 and 32 open their own address.
            // Any unknown id marks the content as loaded.
            switch (connectionId)
            {
                case 1:
                    this.IntroNoTrial = (TextBlock) target;
                    break;

                case 2:
                    this.IntroTrial = (TextBlock) target;
                    break;

                case 3:
                    this.IntroTrialCapable = (TextBlock) target;
                    break;

                case 4:
                    this.IntroLicenseExpired = (TextBlock) target;
                    break;

                case 5:
                    this.IntroBetaExpired = (TextBlock) target;
                    break;

                case 6:
                    this.IntroNetworkLicense = (TextBlock) target;
                    break;

                case 7:
                    this.IntroNetworkLicense2 = (TextBlock) target;
                    break;

                case 8:
                    this.Options = (StackPanel) target;
                    break;

                case 9:
                    this.OptionTrialUnexpired = (TextBlock) target;
                    break;

                case 10:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.ContinueAsTrial_Click);
                    break;

                case 11:
                    this.OptionTrialExpired = (TextBlock) target;
                    break;

                case 12:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.Hyperlink_Click);
                    break;

                case 13:
                    this.OptionEmbarcaderoSerial = (TextBlock) target;
                    break;

                case 14:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.ActivateEmbarcaderoSerial_Click);
                    break;

                case 15:
                    this.OptionSignIn = (TextBlock) target;
                    break;

                case 0x10:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.SignIn_Click);
                    break;

                case 0x11:
                    this.OptionRedownload = (TextBlock) target;
                    break;

                case 0x12:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.Redownload_Click);
                    break;

                case 0x13:
                    this.LoginOk = (TextBlock) target;
                    break;

                case 20:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.SignIn_Click);
                    break;

                case 0x15:
                    this.LoginFailed = (TextBlock) target;
                    break;

                case 0x16:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.SignIn_Click);
                    break;

                case 0x17:
                    this.OptionImportFromFile = (TextBlock) target;
                    break;

                case 0x18:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.ImportFromFile_Click);
                    break;

                case 0x19:
                    this.OptionShopBuy = (TextBlock) target;
                    break;

                case 0x1a:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.Hyperlink_Click);
                    break;

                case 0x1b:
                    this.OptionShopRenew = (TextBlock) target;
                    break;

                case 0x1c:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.Hyperlink_Click);
                    break;

                // Both buttons are kept as fields because ShowProduct switches their visibility
                // against each other.
                case 0x1d:
                    this.CancelButton = (Button) target;
                    this.CancelButton.Click += new RoutedEventHandler(this.Cancel_Click);
                    break;

                case 30:
                    this.TrialButton = (Button) target;
                    this.TrialButton.Click += new RoutedEventHandler(this.ContinueAsTrial_Click);
                    break;

                case 0x1f:
                    this.OutroTrial = (TextBlock) target;
                    break;

                case 0x20:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.Hyperlink_Click);
                    break;

                case 0x21:
                    this.LicenseServer = (TextBlock) target;
                    break;

                case 0x22:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.LicenseServer_Click);
                    break;

                default:
                    this._contentLoaded = true;
                    break;
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Uri resourceLocator = new Uri("/BranoMex.Everwood.Live;component/trialandlicenseform.xaml", UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        [SpecialName]
        public LicensedProduct GetProduct()
        {
            return this.Product_;
        }

        [SpecialName]
        public void SetProduct(LicensedProduct value)
        {
            this.Product_ = value;
        }

        /// <summary>
        /// Reads and writes the copy taken in ShowProduct, not Live.AccountUsername itself.
        /// </summary>
        [Obfuscation(Exclude=true)]
        public string AccountUsername
        {
            get
            {
                return this.DynamicAccountUsername_;
            }
            set
            {
                this.DynamicAccountUsername_ = value;
            }
        }

        [Obfuscation(Exclude=true)]
        public string ProductName
        {
            get
            {
                return this.Product_.ActualDisplayFullName;
            }
            set
            {
                this.Product_.Name = value;
            }
        }

        /// <summary>
        /// Reads and writes TrialDaysLeft on the stored product, so setting it changes the product
        /// object.
        /// </summary>
        [Obfuscation(Exclude=true)]
        public int ProductTrialDaysLeft
        {
            get
            {
                return this.Product_.TrialDaysLeft;
            }
            set
            {
                this.Product_.TrialDaysLeft = value;
            }
        }

        /// <summary>
        /// Passes straight through to the stored product, which must already be set.
        /// </summary>
        [Obfuscation(Exclude=true)]
        public string ProductEmbarcaderoVersionName
        {
            get
            {
                return this.Product_.EmbarcaderoVersionName;
            }
            set
            {
                this.Product_.EmbarcaderoVersionName = value;
            }
        }

        /// <summary>
        /// Read after the window has closed to learn which option ended it.
        /// </summary>
        [SpecialName]
        public Licensing.PriorityLevel GetChoice()
        {
            return this.ParentUserAction_;
        }

        [SpecialName]
        public void SetChoice(Licensing.PriorityLevel value)
        {
            this.ParentUserAction_ = value;
        }
    }
}
