/*
 * Checks the hardware profile on the machine running the tests: Collect yields sixteen named
 * facts, and ComputeMachineId gives the same 64-character upper-case hex id on repeated calls,
 * depending on the machine name but not on network or location fields.
 */
using DALRIRIO.Licensing;

namespace DALRIRIO.Licensing.Tests;

public class MachineHardwareProfileTests
{
    [Fact]
    public void CollectGivesTheSixteenFactsOfThisMachine()
    {
        var facts = MachineHardwareProfile.Collect().ToFacts().ToDictionary(f => f.Name, f => f.Value);

        Assert.Equal(16, facts.Count);
        Assert.Equal(Environment.MachineName, facts["Machine name"]);
        Assert.Equal(Environment.UserName, facts["User name"]);
        // Off Windows the WMI and registry readers give their fallbacks.
        Assert.Equal("n/a", facts["Motherboard UUID"]);
        Assert.Equal("unknown", facts["Windows Product ID"]);
    }

    [Fact]
    public void MachineIdIsStableHexOfTheLocalFacts()
    {
        var id = MachineHardwareProfile.Collect().ComputeMachineId();

        // Upper-case only, so lower-case hex digits would fail the match.
        Assert.Matches("^[0-9A-F]{64}$", id);
        Assert.Equal(id, MachineHardwareProfile.Collect().ComputeMachineId());
    }

    [Fact]
    public void MachineIdFollowsTheMachineNameAndNotTheNetwork()
    {
        // Only MachineName is set, and every other field keeps its default.
        var profile = new MachineHardwareProfile { MachineName = "alpha" };
        var moved = new MachineHardwareProfile
        {
            MachineName = "alpha",
            PublicIpAddress = "203.0.113.7",
            LocalIpAddresses = "10.0.0.2",
            GeoCountry = "Norway",
            GeoState = "Oslo",
            GeoCity = "Oslo"
        };

        // Changing the IP addresses and location must not change the id, so a machine keeps its id
        // across networks.
        Assert.Equal(profile.ComputeMachineId(), moved.ComputeMachineId());
        Assert.NotEqual(profile.ComputeMachineId(), new MachineHardwareProfile { MachineName = "beta" }.ComputeMachineId());
    }
}
