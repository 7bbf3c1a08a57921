/*
 * Names the licensed applications by display string and lists the license kinds, plus a smaller
 * set of states for showing a license in the UI.
 */
namespace DALRIRIO.Licensing;

public static class LicenseApps
{
    public const string RetirementPlanner = "Retirement Planner";

    public const string SheetExplorer = "Sheet Explorer";

    public const string CapIt = "CapIt";

    public const string MediaExplorer = "MediaExplorer";
}

/// <summary>
/// Values are explicit and start at 1, so a default zero matches no kind.
/// </summary>
public enum LicenseKind
{
    Trial = 1,
    Year = 2,
    Perpetual = 3,
    ExtendedTrial = 4,
    SitePerpetual = 5,
    SiteYear = 6,
    GeneralQuestion = 7,
    TenPack = 8
}

public enum LicenseUiKind
{
    Trial,
    Timed,
    Perpetual,
    Expired,
    Invalid
}
