/*
 * Reads optional test key strings from the current user's registry: one per application under the
 * install key path and one value shared across apps. It also reports whether the selected
 * licensing environment is the test one. Each read returns an empty string instead of throwing
 * when off Windows, when the path is blank, or when the key or value is missing or not a string.
 */
using Microsoft.Win32;
using System;

namespace DALRIRIO.Licensing;

/// <summary>Optional per-user test keys read from the registry.</summary>
public static class TestLmKeys
{
    public const string DeniedMessage =
        "Unable to process LM request, contact licensing@vendor.example";

    public const string AppValueName = "testkey";

    /// <summary>Shared across DALRIRIO desktop apps (Software\DALRIRIO\userinfo\globaltestkey).</summary>
    public const string GlobalKeyPath = @"Software\DALRIRIO\userinfo";

    public const string GlobalValueName = "globaltestkey";

    /// <summary>
    /// Compares ordinally, so environment names must match exactly, including case.
    /// </summary>
    public static bool TargetingTestManager =>
        string.Equals(LicenseContacts.SelectedEnvironment, LicenseContacts.TestEnvironment, StringComparison.Ordinal);

    public static string ReadAppKey()
    {
        return Read(LicenseInstall.RegistryKeyPath, AppValueName);
    }

    public static string ReadGlobalKey()
    {
        return Read(GlobalKeyPath, GlobalValueName);
    }

    /// <summary>
    /// Only security, access and I/O exceptions become an empty string; any other exception
    /// propagates. Found values are trimmed.
    /// </summary>
    private static string Read(string path, string name)
    {
        if (!OperatingSystem.IsWindows() || string.IsNullOrWhiteSpace(path))
        {
            return "";
        }

        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(path, writable: false);
            return (key?.GetValue(name) as string)?.Trim() ?? "";
        }
        catch (System.Security.SecurityException)
        {
            return "";
        }
        catch (UnauthorizedAccessException)
        {
            return "";
        }
        catch (System.IO.IOException)
        {
            return "";
        }
    }
}
