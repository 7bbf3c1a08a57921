/*
 * Checks the plain rules on LicenseKind and LicenseContacts: which kinds count as site or seated,
 * which are paid and carry a price label, and how version strings are compared and the update
 * message is worded.
 */
using DALRIRIO.Licensing;

namespace DALRIRIO.Licensing.Tests;

public class LicenseRulesTests
{
    [Fact]
    public void SiteAndSeatedKinds()
    {
        Assert.True(LicenseKind.SiteYear.IsSiteLicense());
        Assert.True(LicenseKind.SitePerpetual.IsSiteLicense());
        // A kind can be both: SitePerpetual is site and seated, while TenPack is seated only.
        Assert.True(LicenseKind.SitePerpetual.IsSeatedLicense());
        Assert.True(LicenseKind.TenPack.IsSeatedLicense());
        Assert.False(LicenseKind.TenPack.IsSiteLicense());
        Assert.False(LicenseKind.Year.IsSeatedLicense());
        Assert.True(LicenseKind.GeneralQuestion.IsGeneralQuestion());
    }

    [Fact]
    public void PaidKindsAndPriceLabels()
    {
        Assert.Equal(LicenseContacts.YearPriceLabel, LicenseContacts.PriceLabelFor(LicenseKind.Year));
        Assert.Equal(LicenseContacts.PerpetualPriceLabel, LicenseContacts.PriceLabelFor(LicenseKind.Perpetual));
        Assert.True(LicenseContacts.IsPaidKind(LicenseKind.TenPack));
        // TenPack is paid yet has no fixed label, so PriceLabelFor returns null.
        Assert.Null(LicenseContacts.PriceLabelFor(LicenseKind.TenPack));
        Assert.False(LicenseContacts.IsPaidKind(LicenseKind.Trial));
    }

    [Fact]
    public void UpdateCheck()
    {
        // A leading word is skipped, and 2.1 ranks below 2.1.1.
        Assert.True(LicenseContacts.IsOlderVersion("Version 2.1", "2.1.1"));
        Assert.False(LicenseContacts.IsOlderVersion("2.1.1", "2.1.1"));
        // An unparsable or null version gives false rather than an error.
        Assert.False(LicenseContacts.IsOlderVersion("two", "2.1.1"));
        Assert.False(LicenseContacts.IsOlderVersion("2.1", null));
        // Spaces around the product name are trimmed, and a blank name falls back to generic
        // wording.
        Assert.Contains("latest version of Sheet Explorer in", LicenseContacts.UpdateRequiredMessage("  Sheet Explorer "));
        Assert.Contains("latest version of this software", LicenseContacts.UpdateRequiredMessage(" "));
    }
}
