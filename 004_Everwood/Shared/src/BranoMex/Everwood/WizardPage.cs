/*
 * Shows a WPF page with two text boxes for the project name and location. They are filled from the
 * settings dictionary and, on ApplyChanges, written back into that same dictionary object, so the
 * caller's settings change in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BranoMex.Everwood
{
    /// <summary>
    /// The engine's wizard page: the project name and location. The host window calls
    /// ValidateChanges before it moves on and ApplyChanges to keep the values.
    /// </summary>
    public class WizardPage : UserControl
    {
        private readonly IDictionary<string, string> fSettings;
        private readonly TextBox fNameBox;
        private readonly TextBox fLocationBox;

        public WizardPage(IDictionary<string, string> settings)
        {
            fSettings = settings;
            var name = SettingsHelper.GetValue(settings, "$name$") ?? String.Empty;
            fNameBox = new TextBox { Text = name, Margin = new Thickness(0, 2, 0, 8) };
            // Without a $location$ setting, the box starts at Documents plus the name, e.g. name
            // Demo gives Documents\Demo. It does not follow later edits of the name box.
            fLocationBox = new TextBox
            {
                Text = SettingsHelper.GetValue(settings, "$location$")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), name),
                Margin = new Thickness(0, 2, 0, 8)
            };

            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Project name:" });
            panel.Children.Add(fNameBox);
            panel.Children.Add(new TextBlock { Text = "Location:" });
            panel.Children.Add(fLocationBox);
            Content = panel;
        }

        public bool ValidateChanges()
        {
            // Only the name is checked; an empty location still passes.
            return !String.IsNullOrWhiteSpace(fNameBox.Text);
        }

        public void ApplyChanges()
        {
            SettingsHelper.SetValue(fSettings, "$name$", fNameBox.Text.Trim());
            SettingsHelper.SetValue(fSettings, "$location$", fLocationBox.Text.Trim());
        }
    }
}
