/*
 * Lists the samples registered for the running IDE and opens the chosen one through the IDE
 * services. The constructor builds a name-to-folder dictionary once and fills the list box with
 * its keys, sorted without regard to case. The Open button and a double click on the list both go
 * to OpenButton_Click. That handler looks the selected name up in the same dictionary and closes
 * the form only when the IDE reports it opened the folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Everwood.Templates;

namespace BranoMex.Everwood
{
    /// <summary>
    /// The welcome screen: lists the samples registered for this IDE under HKLM
    /// SOFTWARE\BranoMex\Everwood\Samples\&lt;IdeNameEx&gt; (value name = sample, value = its folder)
    /// and opens the chosen one in the IDE.
    /// </summary>
    public class WelcomeForm : Form
    {
        private const string SamplesKey = @"SOFTWARE\BranoMex\Everwood\Samples\{0}";

        private readonly IdeServices fIdeServices;
        private readonly IDictionary<string, string> fSampleFolders;
        private readonly ListBox fSamples;

        public WelcomeForm(IdeServices ideServices)
        {
            fIdeServices = ideServices;
            // A sample whose folder no longer exists is passed over, so a stale entry can't be opened.
            fSampleFolders = new RegistryService().ReadRegistryKeyValues<string>(String.Format(SamplesKey, ideServices.IdeNameEx))
                .Where(sample => new StorageService().FolderExists(sample.Value)).ToDictionary(sample => sample.Key, sample => sample.Value);

            Text = "BranoMex Everwood™ Welcome Screen";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 300);
            MinimizeBox = false;
            ShowInTaskbar = false;

            var caption = new Label { Dock = DockStyle.Top, Height = 28, TextAlign = ContentAlignment.MiddleLeft, Text = String.Format("Samples for {0}:", ideServices.IdeNameEx) };
            fSamples = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            fSamples.Items.AddRange(fSampleFolders.Keys.OrderBy(k => k, StringComparer.CurrentCultureIgnoreCase).Cast<object>().ToArray());
            // Selecting the first sample lets Open work at once; with no samples nothing is
            // selected and Open does nothing.
            if (fSamples.Items.Count > 0)
                fSamples.SelectedIndex = 0;
            fSamples.DoubleClick += OpenButton_Click;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var closeButton = new Button { Text = "Close", DialogResult = DialogResult.Cancel };
            closeButton.Click += (sender, e) => Close();
            var openButton = new Button { Text = "Open" };
            openButton.Click += OpenButton_Click;
            // With RightToLeft flow, the first control added sits at the right edge, so Close is
            // rightmost and Open is to its left.
            buttons.Controls.Add(closeButton);
            buttons.Controls.Add(openButton);
            CancelButton = closeButton;

            // The Fill list is added first because docking is laid out from the last-added control
            // back. The button bar and caption take their edges first, and the list fills what is
            // left.
            Controls.Add(fSamples);
            Controls.Add(caption);
            Controls.Add(buttons);
        }

        private void OpenButton_Click(object sender, EventArgs e)
        {
            var sample = fSamples.SelectedItem as string;
            // SelectedItem is null when the list is empty or nothing is selected.
            if (sample == null)
                return;
            // The lookup can't miss, since every list item was taken from fSampleFolders' keys.
            if (fIdeServices.OpenProjectOrSolutionFromFolder(fSampleFolders[sample]))
                Close();
        }
    }
}
