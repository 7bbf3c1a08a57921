/*
 * Checks the heartbeat store end to end inside a throwaway folder: a remembered success leaves
 * exactly one Base64 file that holds neither plain field names nor the machine id, and Clear makes
 * Exists report false.
 */
using DALRIRIO.Licensing;

namespace DALRIRIO.Licensing.Tests;

public class LicenseHeartbeatStoreTests
{
    [Fact]
    public void RememberSuccessWritesAnEncryptedHeartbeatThatClearRemoves()
    {
        // Saved so the finally block can restore the caller's XDG_DATA_HOME, since environment
        // variables are shared by the whole process.
        var saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        var folder = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        try
        {
            var id = new string('A', 64);
            LicenseHeartbeatStore.RememberSuccess("app", id);

            Assert.True(LicenseHeartbeatStore.Exists());
            var text = File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "*", SearchOption.AllDirectories)));
            // Throws, and so fails the test, unless the whole file is valid Base64.
            Convert.FromBase64String(text);
            Assert.DoesNotContain("ApplicationName", text);
            Assert.DoesNotContain(id, text);

            LicenseHeartbeatStore.Clear();
            Assert.False(LicenseHeartbeatStore.Exists());
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
            Directory.Delete(folder, true);
        }
    }
}
