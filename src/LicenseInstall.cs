namespace DALRIRIO.Licensing;

/// <summary>
/// The app's own per-user registry key under HKEY_CURRENT_USER, holding the saved License Manager
/// environment and the app's test key.
/// </summary>
public static class LicenseInstall
{
    public const string RegistryKeyPath = @"Software\DALRIRIO\RetirementPlanner";
}
