using DALRIRIO.Licensing;

// The calling app's part: gather the machine facts, remember a heartbeat, pick the manager.
var profile = MachineHardwareProfile.Collect();
foreach (var fact in profile.ToFacts())
{
    Console.WriteLine($"{fact.Name}: {fact.Value}");
}

var machineId = profile.ComputeMachineId();
Console.WriteLine($"Machine ID: {machineId}");

LicenseHeartbeatStore.RememberSuccess(LicenseApps.RetirementPlanner, machineId);
Console.WriteLine($"Heartbeat exists: {LicenseHeartbeatStore.Exists()}");

if (args.Length > 0)
{
    LicenseContacts.SetEnvironment(args[0]);
}

Console.WriteLine($"License Manager: {LicenseContacts.LicenseManagerBaseUrl}");
Console.WriteLine($"Targeting test manager: {TestLmKeys.TargetingTestManager}");
