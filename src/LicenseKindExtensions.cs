namespace DALRIRIO.Licensing;

/// <summary>
/// Classifies a <see cref="LicenseKind"/> so License Manager and Admin rules live in one
/// place instead of ad-hoc kind checks.
/// </summary>
public static class LicenseKindExtensions
{
    /// <summary>Site license (named seat count); uses customer pools and seat enforcement.</summary>
    public static bool IsSiteLicense(this LicenseKind kind)
    {
        // Only SiteYear and SitePerpetual count; TenPack is seated but is not a site license.
        return kind is LicenseKind.SiteYear or LicenseKind.SitePerpetual;
    }

    /// <summary>Site license or ten pack.</summary>
    public static bool IsSeatedLicense(this LicenseKind kind)
    {
        // TenPack shares seat limits with site licenses without using customer pools.
        return kind.IsSiteLicense() || kind == LicenseKind.TenPack;
    }

    /// <summary>True when the kind is GeneralQuestion.</summary>
    public static bool IsGeneralQuestion(this LicenseKind kind) => kind == LicenseKind.GeneralQuestion;
}

public sealed class LicenseSubmitResult
{
    /// <summary>
    /// Ok reports whether the request succeeded; the flags below give the reasons a request was
    /// refused.
    /// </summary>
    public bool Ok { get; init; }

    /// <summary>Result code reported by the server.</summary>
    public string? Code { get; init; }

    public string? RequestId { get; init; }
    public string? LicenseKey { get; init; }
    /// <summary>
    /// Message is never null, so callers can show it without a check.
    /// </summary>
    public string Message { get; init; } = "";

    /// <summary>True when the server is read-only and is refusing new signups.</summary>
    public bool Maintenance { get; init; }

    /// <summary>True when the site seat cap is reached for a new machine.</summary>
    public bool SeatsExceeded { get; init; }

    /// <summary>True when the trial is finished and a paid key is required.</summary>
    public bool TrialRequiresReview { get; init; }
}

/// <summary>A published application with its newest installer.</summary>
public sealed class PublishedApplication
{
    public string ApplicationName { get; init; } = "";
    public string Version { get; init; } = "";

    /// <summary>File name of the installer.</summary>
    public string Installer { get; init; } = "";
}

public sealed class LicenseValidateResult
{
    /// <summary>
    /// Unreachable, Maintenance, SeatsExceeded, ForceExpired and TestKeyDenied each give a separate
    /// cause when Ok is false, so callers can pick the matching message.
    /// </summary>
    public bool Ok { get; init; }

    /// <summary>True when we could not reach the server.</summary>
    public bool Unreachable { get; init; }

    public string Message { get; init; } = "";

    /// <summary>True when the server is read-only.</summary>
    public bool Maintenance { get; init; }

    /// <summary>True when the site seat cap is already filled; this computer cannot hold a seat.</summary>
    public bool SeatsExceeded { get; init; }

    /// <summary>True when the server forces the license to expire.</summary>
    public bool ForceExpired { get; init; }

    /// <summary>True when the server denied a test key.</summary>
    public bool TestKeyDenied { get; init; }

    /// <summary>Workstations currently holding a seat on this key.</summary>
    public int SeatCount { get; init; }

    /// <summary>Seats the key grants.</summary>
    public int MaxSeats { get; init; }

    /// <summary>
    /// UsedSeats is a separate field from SeatCount, filled as the server reports it.
    /// </summary>
    public int UsedSeats { get; init; }

    /// <summary>License key returned by the server.</summary>
    public string? LicenseKey { get; init; }

    /// <summary>Request on file.</summary>
    public string? RequestId { get; init; }
}

public sealed class LicenseDiscountResult
{
    public bool Ok { get; init; }
    /// <summary>
    /// Matched tells whether the discount code applied; Ok alone only reports that the call
    /// succeeded.
    /// </summary>
    public bool Matched { get; init; }
    /// <summary>
    /// Price, Due and DiscountAmount are amounts in the units the server sends.
    /// </summary>
    public decimal Price { get; init; }
    public decimal Due { get; init; }
    public decimal DiscountAmount { get; init; }
    public string Message { get; init; } = "";
}

/// <summary>Payment status reported by the License Manager.</summary>
public sealed class LicenseCheckoutStatus
{
    public bool Ok { get; init; }

    /// <summary>Payment state reported by the server.</summary>
    public string Status { get; init; } = "";

    public string? LicenseKey { get; init; }

    /// <summary>True when the customer cancelled the purchase.</summary>
    public bool Cancelled { get; init; }
}
