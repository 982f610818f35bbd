/*
 * Holds the host window's wizard engine, protected so subclasses can reach it.
 */
namespace BranoMex.Everwood.RadStudio.Wizard
{
    public partial class HostWindow
    {
        protected IWizardEngine fWizardEngine;
    }
}
