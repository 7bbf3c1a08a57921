/*
 * Pins down how LicenseContacts picks a License Manager: "test" in either letter case selects the
 * test manager, other values select production, and a BAREMETAL_LM_URL override replaces the
 * address unless it names a known manager. Each test starts with the override cleared, and Dispose
 * restores both the variable and the selected environment.
 */
using DALRIRIO.Licensing;

namespace DALRIRIO.Licensing.Tests;

/// <summary>These change the process-wide environment selection and BAREMETAL_LM_URL.</summary>
public class LicenseManagerAddressTests : IDisposable
{
    /// <summary>
    /// Captured before each test, since xUnit builds a new instance per test, so Dispose can put
    /// both values back.
    /// </summary>
    private readonly string? savedUrl = Environment.GetEnvironmentVariable("BAREMETAL_LM_URL");
    private readonly string savedEnvironment = LicenseContacts.SelectedEnvironment;

    public LicenseManagerAddressTests() => Environment.SetEnvironmentVariable("BAREMETAL_LM_URL", null);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("BAREMETAL_LM_URL", savedUrl);
        LicenseContacts.SetEnvironment(savedEnvironment);
    }

    [Fact]
    public void TestSelectsTheTestManager()
    {
        LicenseContacts.SetEnvironment("test");

        Assert.Equal(LicenseContacts.TestEnvironment, LicenseContacts.SelectedEnvironment);
        Assert.Equal(LicenseContacts.LicenseManagerTestUrl, LicenseContacts.LicenseManagerBaseUrl);
        Assert.True(TestLmKeys.TargetingTestManager);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("staging")]
    public void AnythingElseSelectsProduction(string? environment)
    {
        // Switching to test first proves that the next call moves the selection back, rather than
        // production just being the default.
        LicenseContacts.SetEnvironment("TEST");
        LicenseContacts.SetEnvironment(environment);

        Assert.Equal(LicenseContacts.ProductionEnvironment, LicenseContacts.SelectedEnvironment);
        Assert.Equal(LicenseContacts.LicenseManagerPublicUrl, LicenseContacts.LicenseManagerBaseUrl);
        Assert.False(TestLmKeys.TargetingTestManager);
    }

    [Fact]
    public void OverrideWinsUnlessItNamesAKnownManager()
    {
        LicenseContacts.SetEnvironment("TEST");
        Environment.SetEnvironmentVariable("BAREMETAL_LM_URL", "http://localhost:9000/lm/");
        // The override's trailing slash is dropped.
        Assert.Equal("http://localhost:9000/lm", LicenseContacts.LicenseManagerBaseUrl);

        // An upper-case scheme and host with a trailing slash still count as a known manager
        // address, so the selected test URL is used instead of the override.
        Environment.SetEnvironmentVariable("BAREMETAL_LM_URL", "HTTPS://LICENSE-OLD.example/lm/");
        Assert.Equal(LicenseContacts.LicenseManagerTestUrl, LicenseContacts.LicenseManagerBaseUrl);
    }

    [Fact]
    public void TestKeysAreEmptyOffWindows()
    {
        // Expects empty keys, so this assertion assumes the tests run off Windows.
        Assert.Equal("", TestLmKeys.ReadAppKey());
        Assert.Equal("", TestLmKeys.ReadGlobalKey());
    }
}
