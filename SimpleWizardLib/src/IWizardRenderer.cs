/*
 * Wizard calls RenderWizardPage after a move is accepted, before PageEntered.
 */
namespace SimpleWizardLib
{
    public interface IWizardRenderer
    {
        void RenderWizardPage(WizardPage page);
    }
}
