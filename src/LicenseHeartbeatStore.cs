/*
 * Records the last successful key-server answer as an encrypted JSON file under local app data.
 * The record holds the app name, the machine id and the UTC time. Exists and Clear check for and
 * delete that file. Every file error is swallowed.
 */
using System.IO;
using System.Text.Json;

namespace DALRIRIO.Licensing;

/// <summary>
/// Remembers when the key server last answered successfully.
/// </summary>
public static class LicenseHeartbeatStore
{
    private sealed class Heartbeat
    {
        public string? ApplicationName { get; set; }
        public string? MachineId { get; set; }
        public DateTimeOffset? LastSuccessUtc { get; set; }
    }

    public static void RememberSuccess(string? applicationName, string machineId)
    {
        try
        {
            var path = GetPath();
            // Creates the folder first, because WriteAllText does not create missing directories.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var heartbeat = new Heartbeat
            {
                ApplicationName = applicationName,
                MachineId = machineId,
                LastSuccessUtc = DateTimeOffset.UtcNow
            };
            var json = JsonSerializer.Serialize(heartbeat);
            // The codec is passed the machine id along with the JSON.
            var payload = LicenseCodec.EncryptForStorage(json, machineId);
            File.WriteAllText(path, payload);
        }
        catch
        {
        }
    }

    public static bool Exists()
    {
        // Reports only that the file exists, not that it decrypts or is recent.
        try { return File.Exists(GetPath()); }
        catch { return false; }
    }

    /// <summary>Deletes the stored heartbeat.</summary>
    public static void Clear()
    {
        try
        {
            var path = GetPath();
            if (File.Exists(path)) File.Delete(path);
        }
        catch
        {
        }
    }

    private static string GetPath() =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuameNix", "RetirementPlanner",
            "license-heartbeat.bin");
}
