/*
 * How an offered version relates to the installed one.
 */
namespace WelleFen.Wizard.Steps
{
    public enum UpdateType
    {
        Upgrade,
        Same,
        Downgrade,
        Beta,
        None
    }
}
