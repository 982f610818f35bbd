/*
 * Closes every open form while an action runs, checking every 200 ms, and returns the captions of
 * the forms it closed, in closing order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Everwood.Tests
{
    /// <summary>Closes each message box that an action shows and gives back their captions.</summary>
    internal static class MessageBoxes
    {
        public static List<string> CloseWhile(Action action)
        {
            var captions = new List<string>();
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    // A Windows Forms timer ticks on the calling thread's message loop, so this
                    // runs only while the action pumps messages, as a modal dialog does; OpenForms
                    // is copied first because closing a form changes it.
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        captions.Add(form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                try
                {
                    action();
                }
                finally
                {
                    timer.Stop();
                }
            }
            return captions;
        }
    }
}
