/*
 * Holds the licensing message text, price labels and the License Manager address choice for client
 * apps. The selected environment, production or test, is read once from a current-user registry
 * value when the type is first used. That value may hold a mode name, the current URL or an older
 * URL, and is rewritten to the current URL. SetEnvironment changes the selection and stores the
 * matching URL. LicenseManagerBaseUrl uses an environment-variable override only when it names an
 * unknown address, and otherwise follows the selection. The version helpers compare strings such
 * as "Version 2.1".
 */
namespace DALRIRIO.Licensing;

public static class LicenseContacts
{
    public const string RequestEmail = "licensing@vendor.example";
    public const string TrialRequiresReviewMessage =
        "The trial period is over. A paid license is required to use this application.";
    public const string LicenseNeededCaption = "License Needed";
    public const string LicenseNeededDetail =
        "Connect to the internet to proceed, then click the key to activate.";
    public const string InternetRequiredMessage =
        "Connect to the internet to proceed, then click the key to activate.";
    public const string SiteLicenseVerifyFailedMessage = "License check could not be verified. An Internet connection to License Manager is required for site-licensed software.";

    public const string SiteLicenseSeatsFullMessage =
        "Maximum seat count has been reached. This computer cannot activate another seat.";

    /// <summary>Shown when License Manager is read-only and a new signup is attempted.</summary>
    public const string MaintenanceSignupMessage =
        "The License Manager server is currently unavailable for routine maintenance. Please try again later or contact DALRIRIO.";

    /// <summary>Shown when an existing license check cannot reach a writable manager.</summary>
    public const string MaintenanceRetryLaterMessage =
        "License Manager is in maintenance. Please try your license request at another time.";

    public const string TrialPerComputerMessage =
        "One free trial per computer. After it expires, a paid license is required.";

    public const string LicenseManagerPublicUrl = "https://www.vendor.example/lm";
    public const string LicenseManagerTestUrl  = "https://test.vendor.example/lm";
    /// <summary>
    /// Older addresses are still recognized when read back from the registry or the override, and
    /// map to production or test.
    /// </summary>
    private static readonly string[] PreviousPublicUrls =
        ["https://license-old.example/lm", "https://planner-old.example/lm"];
    private static readonly string[] PreviousTestUrls =
        ["https://license-old-test.example/lm", "https://planner-old-test.example/lm"];
    public const string LicenseManagerLocalUrl = "http://127.0.0.1:8787/lm";

    public const string ProductionEnvironment = "PROD";
    public const string TestEnvironment = "TEST";
    public const string EnvironmentValueName = "Environment";
    public static string EnvironmentKeyPath => LicenseInstall.RegistryKeyPath;
    public const string YearPriceLabel = "$24.99";
    public const string PerpetualPriceLabel = "$49.99";

    /// <summary>
    /// Runs once, before any static member is used, so SelectedEnvironment is set before any caller
    /// reads it.
    /// </summary>
    static LicenseContacts() => SelectedEnvironment = ReadSavedEnvironment();

    public static string SelectedEnvironment { get; private set; }

    public static void SetEnvironment(string? environment)
    {
        // Any value other than TEST, in any letter case, becomes PROD; this includes null and
        // unknown names.
        var normalized = string.Equals(environment, TestEnvironment, StringComparison.OrdinalIgnoreCase)
            ? TestEnvironment
            : ProductionEnvironment;
        // When the selection is unchanged, this returns early and skips the registry write; what
        // gets stored is the URL, not the mode name.
        if (string.Equals(SelectedEnvironment, normalized, StringComparison.Ordinal)) return;
        SelectedEnvironment = normalized;
        WriteEnvironmentUrl(UrlForEnvironment(normalized));
    }

    public static string LicenseManagerBaseUrl
    {
        get
        {
            var configured = Environment.GetEnvironmentVariable("BAREMETAL_LM_URL");
            if (!string.IsNullOrWhiteSpace(configured))
            {
                var trimmed = configured.Trim().TrimEnd('/');
                // An override naming a current or older manager address is ignored, and the code
                // falls through to the selected environment; only other addresses win.
                if (!IsKnownManagerUrl(trimmed)) return trimmed;
            }
            return string.Equals(SelectedEnvironment, TestEnvironment, StringComparison.Ordinal)
                ? LicenseManagerTestUrl
                : LicenseManagerPublicUrl;
        }
    }

    private static string ReadSavedEnvironment()
    {
        if (!OperatingSystem.IsWindows()) return ProductionEnvironment;
        try
        {
            // Opens the key read-only; a missing key or value leaves raw null, which matches
            // neither branch.
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(EnvironmentKeyPath, false);
            var raw = (key?.GetValue(EnvironmentValueName) as string)?.Trim();
            // Mode names and previous URLs are rewritten to the current URL on read.
            if (SameUrl(raw ?? "", LicenseManagerTestUrl) || MatchesUrl(raw ?? "", PreviousTestUrls)
                || string.Equals(raw, TestEnvironment, StringComparison.OrdinalIgnoreCase))
            {
                // Saved data is moved to the current URL: a stored "test" or an older test address
                // is replaced, while the exact current URL is left untouched.
                if (!SameUrl(raw ?? "", LicenseManagerTestUrl)) WriteEnvironmentUrl(LicenseManagerTestUrl);
                return TestEnvironment;
            }
            if (SameUrl(raw ?? "", LicenseManagerPublicUrl) || MatchesUrl(raw ?? "", PreviousPublicUrls)
                || string.Equals(raw, ProductionEnvironment, StringComparison.OrdinalIgnoreCase))
            {
                if (!SameUrl(raw ?? "", LicenseManagerPublicUrl)) WriteEnvironmentUrl(LicenseManagerPublicUrl);
                return ProductionEnvironment;
            }
        }
        catch (System.Security.SecurityException) { }
        catch (UnauthorizedAccessException) { }
        catch (System.IO.IOException) { }
        // A missing, unrecognized or unreadable value means production, and nothing is written
        // back.
        return ProductionEnvironment;
    }

    private static string UrlForEnvironment(string environment) =>
        string.Equals(environment, TestEnvironment, StringComparison.Ordinal)
            ? LicenseManagerTestUrl
            : LicenseManagerPublicUrl;

    private static void WriteEnvironmentUrl(string url)
    {
        if (!OperatingSystem.IsWindows()) return;
        try
        {
            // CreateSubKey opens the key or creates it as writable; the catches below drop any
            // failure, so the in-memory selection still changes.
            using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(EnvironmentKeyPath, true);
            key?.SetValue(EnvironmentValueName, url, Microsoft.Win32.RegistryValueKind.String);
        }
        catch (System.Security.SecurityException) { }
        catch (UnauthorizedAccessException) { }
        catch (System.IO.IOException) { }
    }

    private static bool IsKnownManagerUrl(string url) =>
        SameUrl(url, LicenseManagerPublicUrl) || SameUrl(url, LicenseManagerTestUrl)
        || MatchesUrl(url, PreviousPublicUrls) || MatchesUrl(url, PreviousTestUrls);
    private static bool MatchesUrl(string url, string[] candidates) =>
        candidates.Any(candidate => SameUrl(url, candidate));
    private static bool SameUrl(string left, string right) =>
        string.Equals(left.TrimEnd('/'), right.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);

    /// <summary>Paid options offered in clients (non-trial and not free FreeForever).</summary>
    public static bool IsPaidKind(LicenseKind kind) =>
        kind is LicenseKind.Year or LicenseKind.Perpetual or LicenseKind.TenPack;

    /// <summary>Say which product so each app reads specifically.</summary>
    public static string UpdateRequiredMessage(string? applicationName)
    {
        // A null or blank name falls back to a generic phrase.
        var product = string.IsNullOrWhiteSpace(applicationName) ? "this software" : applicationName.Trim();
        return $"You must be using the latest version of {product} in order to license this software.";
    }

    /// <summary>True when a named running version is older than the manager's latest.</summary>
    public static bool IsOlderVersion(string? running, string? latest)
    {
        // If either string fails to parse, this returns false, so an unreadable version never
        // reports the app as outdated.
        if (!TryVersion(running, out var have) || !TryVersion(latest, out var want)) return false;
        return have < want;
    }

    private static bool TryVersion(string? text, out Version version)
    {
        version = new Version(0, 0);
        var value = (text ?? "").Trim();
        // Strips a leading "Version " prefix in any case, so "Version 2.1.0" parses as 2.1.0; per
        // Version ordering, 2.1.0 is less than 2.1.0.0.
        if (value.StartsWith("Version ", StringComparison.OrdinalIgnoreCase))
            value = value["Version ".Length..].Trim();
        return Version.TryParse(value, out version!);
    }

    /// <summary>
    /// Only Year and Perpetual have labels; TenPack, although IsPaidKind counts it as paid, gets
    /// null here.
    /// </summary>
    public static string? PriceLabelFor(LicenseKind kind) =>
        kind switch
        {
            LicenseKind.Year => YearPriceLabel,
            LicenseKind.Perpetual => PerpetualPriceLabel,
            _ => null
        };
}
