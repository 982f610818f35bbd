/*
 * Lists the installed licensed products and refreshes their licensing and update status. The
 * constructor binds the list at once and then calls ForceRefresh. ForceRefresh shows a busy
 * message and asks Licensing.UpdateChecker to refresh; its callback then updates the status line,
 * the login link, the update notice and the list on the window's dispatcher. Double-clicking a
 * product row opens the web page for that product's update through the shell. The login link runs
 * the refresh again after WelcomeLogin succeeds.
 */
namespace BranoMex.Everwood.Live
{
    using BranoMex.Everwood;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Threading;

    [System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class ProductManagerForm : Window, IComponentConnector
    {
        /// <summary>
        /// Set once the markup is loaded so that InitializeComponent does not load it again.
        /// Connect also sets it for unknown ids.
        /// </summary>
        private bool _contentLoaded;
        internal TextBlock IntroNoTrial;
        internal ListView ProductsListView;
        internal TextBlock UpdateInfo;
        internal TextBlock Status;
        /// <summary>
        /// Holds the login hyperlink. It is shown only after a refresh that used the fallback and
        /// is hidden otherwise.
        /// </summary>
        internal TextBlock CheckLogin;

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void UpdateProduct(LicensedProduct aProduct)
        {
            // Does nothing unless an update is available. A paid update goes to the renewal page,
            // otherwise a prerelease goes to the beta site, otherwise the normal downloads page is
            // used. A paid prerelease therefore goes to renewal.
            if (aProduct.UpdateAvailable)
            {
                string fileName = aProduct.UpdateIsNotFree ? "https://secure.example/portal/renew" : (aProduct.UpdateIsPrerelease ? "http://beta.example" : "http://downloads.example");
                Process process = new Process();
                ProcessStartInfo startInfo = process.StartInfo;
                // Shell execute lets the system open the address with its default handler instead
                // of treating it as an executable.
                startInfo.UseShellExecute = true;
                startInfo.FileName = fileName;
                process.Start();
            }
        }

        private void ProductsListView_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // Walks from the element under the mouse up the visual tree until it reaches the
            // ListView itself. A double-click on a header or an empty area therefore meets no
            // ListViewItem and does nothing.
            for (object element = ((UIElement) sender).InputHitTest(e.GetPosition((IInputElement) sender)) as UIElement; element != sender; element = VisualTreeHelper.GetParent((DependencyObject) element) as UIElement)
            {
                if (!(element is ListViewItem))
                {
                    continue;
                }
                // The row content can be cast to LicensedProduct because the list's ItemsSource
                // always comes from GetInstalledProducts.
                LicensedProduct product = (LicensedProduct) (element as ListViewItem).Content;
                this.UpdateProduct(product);
            }
        }

        private void ForceRefresh()
        {
            // Shows the busy message and hides the login link before the refresh starts, so an
            // earlier failure does not stay on screen during the refresh.
            this.Status.Text = Licensing.Resources2.ProductManagerRefreshing;
            this.Status.Visibility = Visibility.Visible;
            this.CheckLogin.Visibility = Visibility.Collapsed;
            Licensing.UpdateChecker.SynchronousRefreshLicensingAndUpdates(true, delegate {
                // Controls may only be changed on the window's thread. Dispatcher.Invoke runs this
                // block there and waits for it, whichever thread runs the callback.
                this.Dispatcher.Invoke(new InvokeCallback(() => {
                    // A fallback means the online check did not succeed, so the failure text and
                    // the login link are shown. Otherwise the status line is cleared and hidden.
                    if (Licensing.UpdateChecker.GetUsedFallback())
                    {
                        this.Status.Text = Licensing.Resources2.UpdateCheckedFailedForLicensed;
                        this.Status.Visibility = Visibility.Visible;
                        this.CheckLogin.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.Status.Text = "";
                        this.Status.Visibility = Visibility.Collapsed;
                        this.CheckLogin.Visibility = Visibility.Collapsed;
                    }
                    this.UpdateInfo.Visibility = BranoMex.Everwood.Live.Live.UpdatesAvailable ? Visibility.Visible : Visibility.Collapsed;
                    // Binding a fresh query makes the list read the products again after the
                    // refresh.
                    this.ProductsListView.ItemsSource = this.GetInstalledProducts();
                }), new object[0]);
            });
        }

        private void RefreshClick(object sender, RoutedEventArgs e)
        {
            this.ForceRefresh();
        }

        private void CheckLogin_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes only when the login reports success. A cancelled or failed login leaves
            // the window as it was.
            if (BranoMex.Everwood.Live.Live.WelcomeLogin(true))
            {
                this.ForceRefresh();
            }
        }

        public ProductManagerForm()
        {
            Type info = base.GetType();
            AssemblyName assemblyName = info.Assembly.GetName();
            Application.LoadComponent(this, new Uri(string.Format("/{0};v{1};component{2}/{3}.xaml", new object[] { assemblyName.Name, assemblyName.Version, string.Empty, "ProductManagerForm" }), UriKind.Relative));
            // The named fields are assigned by Connect while the markup loads, so the lines below
            // can only use them after this point.
            this.InitializeComponent();
            this.CheckLogin.Visibility = Visibility.Collapsed;
            // Binding before the refresh shows the locally known products straight away, before
            // the refresh callback rebinds the list.
            this.ProductsListView.ItemsSource = this.GetInstalledProducts();
            this.ForceRefresh();
        }

        public IEnumerable<LicensedProduct> GetInstalledProducts()
        {
            // The query is lazy: it runs again each time it is enumerated, and it yields nothing
            // when no product is installed. Products are sorted by their full display name.
            return LiveBase.LicensedProducts.GetProducts().Values
                .Where<LicensedProduct>(p => p.Installed)
                .OrderBy<LicensedProduct, string>(p => p.ActualDisplayFullName);
        }

        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Each id must match the one compiled into the markup for that element. The list view
            // also gets its double-click handler here, and any unknown id marks the content as
            // loaded.
            switch (connectionId)
            {
                case 1:
                    this.IntroNoTrial = (TextBlock) target;
                    break;

                case 2:
                    this.ProductsListView = (ListView) target;
                    this.ProductsListView.MouseDoubleClick += new MouseButtonEventHandler(this.ProductsListView_MouseDoubleClick_1);
                    break;

                case 3:
                    ((Button) target).Click += new RoutedEventHandler(this.RefreshClick);
                    break;

                case 4:
                    this.UpdateInfo = (TextBlock) target;
                    break;

                case 5:
                    ((Button) target).Click += new RoutedEventHandler(this.CloseClick);
                    break;

                case 6:
                    this.Status = (TextBlock) target;
                    break;

                case 7:
                    this.CheckLogin = (TextBlock) target;
                    break;

                case 8:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.CheckLogin_Click);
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
                Uri resourceLocator = new Uri("/BranoMex.Everwood.Live;component/productmanagerform.xaml", UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        /// <summary>
        /// A parameterless delegate type. ForceRefresh uses it to pass its lambda to
        /// Dispatcher.Invoke together with an empty argument array.
        /// </summary>
        internal delegate void InvokeCallback();
    }
}
