// Stand-in for the RAD Studio IDE: starts the host window, which plays the IDE for the plug-in.
using System;
using System.Windows.Forms;

namespace RadStudioHost
{
    internal static class Program
    {
        /// <summary>
        /// RadStudioHost [--execute &lt;wizard id&gt;]: with --execute the named gallery wizard runs once
        /// the IDE is idle, as if it had been chosen in the gallery.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            string executeId = null;
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--execute")
                    executeId = args[i + 1];
            Application.Run(new HostForm(executeId));
        }
    }
}
