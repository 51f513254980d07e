/*
 * Aspect ratio of a menu template, decoded from bit 0x04 of its variant key.
 */
#region Using Directives


#endregion

namespace Ellemex.MovieWizardLibrary
{
    public enum TemplateAspectRatio
    {
        FourByThree,
        SixteenByNine
    }
}
