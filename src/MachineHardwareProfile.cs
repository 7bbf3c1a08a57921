/*
 * Gathers a best-effort description of the host: WMI hardware serials, Windows version data from
 * the registry, locale and region, local and public IP addresses, and an IP-based geolocation. It
 * puts them in an immutable profile and hashes a subset into a machine id. Collect is the entry
 * point and calls the private readers. Each reader catches its own failures and falls back to
 * "unknown", "unavailable" or "n/a". The public IP and the locale's country feed the geolocation
 * lookup. Both network lookups share one static HttpClient and block for at most two seconds each.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace DALRIRIO.Licensing;

public sealed class MachineHardwareProfile
{
    /// <summary>
    /// Created once at type initialization, so the user agent and timeout apply to the public-IP
    /// and geolocation requests alike.
    /// </summary>
    private static readonly HttpClient Http = CreateHttpClient();

    /// <summary>
    /// Placeholder defaults apply when an object initializer leaves a property unset.
    /// </summary>
    public string MotherboardUuid { get; init; } = "unknown";

    public string DiskSerial { get; init; } = "unknown";

    public string MotherboardSerial { get; init; } = "unknown";

    public string WindowsInstallDate { get; init; } = "unknown";

    public string WindowsProductId { get; init; } = "unknown";

    public string WindowsDigitalProductId { get; init; } = "unknown";

    public string WindowsVersion { get; init; } = "unknown";

    public string MachineName { get; init; } = Environment.MachineName;

    public string UserName { get; init; } = Environment.UserName;

    public string LocalIpAddresses { get; init; } = "unknown";

    public string PublicIpAddress { get; init; } = "unavailable";

    public string GeoCountry { get; init; } = "unknown";

    public string GeoState { get; init; } = "unknown";

    public string GeoCity { get; init; } = "unknown";

    public string SystemRegion { get; init; } = "unknown";

    public string SystemLocale { get; init; } = "unknown";

    public static MachineHardwareProfile Collect()
    {
        var windows = ReadWindowsNtCurrentVersion();
        var localeRegion = ReadLocaleAndRegion();
        var local = ReadLocalIpAddresses();
        // The public IP must be read before the geolocation, which looks it up by that address and
        // falls back to the locale country read just above.
        var publicIp = TryReadPublicIpAddress();
        var geo = TryReadGeoLocation(publicIp, localeRegion.CountryName);

        return new MachineHardwareProfile
        {
            MotherboardUuid = ReadWmiFirst("SELECT UUID FROM Win32_ComputerSystemProduct", "UUID"),
            DiskSerial = ReadPhysicalDiskSerials(),
            MotherboardSerial = ReadWmiFirst(
                "SELECT SerialNumber FROM Win32_BaseBoard",
                "SerialNumber"),
            WindowsInstallDate = windows.InstallDate,
            WindowsProductId = windows.ProductId,
            WindowsDigitalProductId = windows.DigitalProductId,
            WindowsVersion = windows.Version,
            MachineName = Environment.MachineName,
            UserName = Environment.UserName,
            LocalIpAddresses = local,
            PublicIpAddress = publicIp,
            GeoCountry = geo.Country,
            GeoState = geo.State,
            GeoCity = geo.City,
            SystemRegion = localeRegion.Region,
            SystemLocale = localeRegion.Locale
        };
    }

    /// <summary>
    /// Joins twelve values with '|' in a fixed order, UTF-8 encodes the result and returns its
    /// SHA-256 hash as 64 uppercase hex characters. IP addresses and geo fields are excluded, so
    /// connectivity does not change the id. Region, locale, time zone, user name and the profile
    /// folder are included, so changing any of them does. Reordering or adding a value changes
    /// every id.
    /// </summary>
    public string ComputeMachineId()
    {
        const char separator = '|';
        Span<string> values =
        [
            MachineName,
            UserName,
            MotherboardUuid,
            DiskSerial,
            MotherboardSerial,
            WindowsInstallDate,
            WindowsProductId,
            WindowsDigitalProductId,
            WindowsVersion,
            SystemRegion,
            SystemLocale,
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
        ];
        var canonical = string.Join(separator, values);
        var bytes = Encoding.UTF8.GetBytes(canonical);
        return Convert.ToHexString(SHA256.HashData(bytes));
    }

    /// <summary>
    /// Lists every field, including the network ones left out of the machine id, as labelled pairs
    /// in a fixed display order.
    /// </summary>
    public IReadOnlyList<HardwareFact> ToFacts()
    {
        return
        [
            new HardwareFact("Motherboard UUID", MotherboardUuid),
            new HardwareFact("Disk serial(s)", DiskSerial),
            new HardwareFact("Motherboard serial", MotherboardSerial),
            new HardwareFact("Windows install date", WindowsInstallDate),
            new HardwareFact("Windows Product ID", WindowsProductId),
            new HardwareFact("DigitalProductId", WindowsDigitalProductId),
            new HardwareFact("Windows version / build", WindowsVersion),
            new HardwareFact("Local IP address(es)", LocalIpAddresses),
            new HardwareFact("Public IP address", PublicIpAddress),
            new HardwareFact("Geo country", GeoCountry),
            new HardwareFact("Geo state", GeoState),
            new HardwareFact("Geo city", GeoCity),
            new HardwareFact("System region", SystemRegion),
            new HardwareFact("System locale", SystemLocale),
            new HardwareFact("Machine name", MachineName),
            new HardwareFact("User name", UserName)
        ];
    }

    private static HttpClient CreateHttpClient()
    {
        // Short timeout keeps lookups from stalling when the host has no connectivity.
        var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("RetirementPlanner-LicenseRequest/1.0");
        return http;
    }

    /// <summary>
    /// Keeps only interfaces that are up and are neither loopback nor tunnel. It takes their IPv4
    /// and IPv6 unicast addresses, minus loopback and IPv6 link-local ones, and joins the distinct
    /// addresses with "; " in discovery order.
    /// </summary>
    private static string ReadLocalIpAddresses()
    {
        try
        {
            var addresses = new List<string>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up ||
                    nic.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                    nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                {
                    continue;
                }

                foreach (var unicast in nic.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily is not
                        (System.Net.Sockets.AddressFamily.InterNetwork or
                         System.Net.Sockets.AddressFamily.InterNetworkV6))
                    {
                        continue;
                    }

                    if (IPAddress.IsLoopback(unicast.Address) ||
                        unicast.Address.IsIPv6LinkLocal)
                    {
                        continue;
                    }

                    addresses.Add(unicast.Address.ToString());
                }
            }

            // With no qualifying address, or on any exception, the result is the same "unknown"
            // placeholder.
            return addresses.Count > 0
                ? string.Join("; ", addresses.Distinct(StringComparer.OrdinalIgnoreCase))
                : "unknown";
        }
        catch
        {
            return "unknown";
        }
    }

    /// <summary>
    /// Runs the request on the thread pool and blocks the caller for up to two seconds. On timeout
    /// it throws and leaves the request running. On failure, GetResult rethrows the request's own
    /// exception rather than an AggregateException. Every caller catches all exceptions.
    /// </summary>
    private static string ReadHttp(string url)
    {
        var task = Task.Run(() => Http.GetStringAsync(url));
        if (!task.Wait(TimeSpan.FromSeconds(2)))
        {
            throw new TimeoutException("The network lookup timed out.");
        }
        return task.GetAwaiter().GetResult();
    }

    private static string TryReadPublicIpAddress()
    {
        try
        {
            var value = ReadHttp("https://api.ipify.org").Trim();
            // Parsing the trimmed body rejects any response that is not a bare address, such as an
            // error page.
            return IPAddress.TryParse(value, out _) ? value : "unavailable";
        }
        catch
        {
            return "unavailable";
        }
    }

    private static (string Country, string State, string City) TryReadGeoLocation(
        string publicIp,
        string localeCountry)
    {
        // The lookup runs only when the public IP parses as an address, so the "unavailable"
        // placeholder never reaches the URL.
        if (!string.IsNullOrWhiteSpace(publicIp)
            && !publicIp.Equals("unavailable", StringComparison.OrdinalIgnoreCase)
            && IPAddress.TryParse(publicIp, out _))
        {
            try
            {
                using var document = JsonDocument.Parse(
                    ReadHttp($"http://ip-api.com/json/{publicIp}?fields=status,country,regionName,city"));
                var root = document.RootElement;
                // Only a "success" status yields values; any other status, a parse error or a
                // network failure falls through to the locale fallback. A missing or null field
                // becomes "unknown" on its own.
                if (root.TryGetProperty("status", out var status) &&
                    status.GetString() == "success")
                {
                    return (
                        root.TryGetProperty("country", out var country) ? country.GetString() ?? "unknown" : "unknown",
                        root.TryGetProperty("regionName", out var region) ? region.GetString() ?? "unknown" : "unknown",
                        root.TryGetProperty("city", out var city) ? city.GetString() ?? "unknown" : "unknown");
                }
            }
            catch
            {
                // Offline or rate-limited lookups should not break licensing.
            }
        }

        // The fallback gives the country from the locale's region name, with state and city
        // unknown.
        return (string.IsNullOrWhiteSpace(localeCountry) ? "unknown" : localeCountry, "unknown", "unknown");
    }

    /// <summary>
    /// Builds the region text from the region's English name, its two-letter code, the registry Geo
    /// name and nation, and the time zone display name. Blank parts are dropped and the rest are
    /// joined with " · ". The locale text lists the culture name and display name, plus the UI
    /// culture only when it differs. For example, en-US with an English UI and the same UI culture
    /// gives "en-US · English (United States)". The third value is the bare country name for the
    /// geolocation fallback.
    /// </summary>
    private static (string Region, string Locale, string CountryName) ReadLocaleAndRegion()
    {
        try
        {
            var culture = CultureInfo.CurrentCulture;
            var uiCulture = CultureInfo.CurrentUICulture;
            var region = RegionInfo.CurrentRegion;
            var geoName = ReadGeoName();
            var geoNation = ReadGeoNation();
            var timeZone = TimeZoneInfo.Local.DisplayName;

            var regionParts = new[]
            {
                region.EnglishName,
                region.TwoLetterISORegionName,
                string.IsNullOrWhiteSpace(geoName) ? null : $"Geo {geoName}",
                string.IsNullOrWhiteSpace(geoNation) ? null : $"Nation {geoNation}",
                timeZone
            }.Where(s => !string.IsNullOrWhiteSpace(s));

            var localeParts = new[]
            {
                culture.Name,
                culture.DisplayName,
                uiCulture.Name.Equals(culture.Name, StringComparison.OrdinalIgnoreCase)
                    ? null
                    : $"UI {uiCulture.Name}"
            }.Where(s => !string.IsNullOrWhiteSpace(s));

            var regionText = string.Join(" · ", regionParts);
            var localeText = string.Join(" · ", localeParts);

            return (
                string.IsNullOrWhiteSpace(regionText) ? "unknown" : regionText,
                string.IsNullOrWhiteSpace(localeText) ? "unknown" : localeText,
                region.EnglishName);
        }
        catch
        {
            // If RegionInfo or culture access throws, all three values become "unknown", including
            // the geolocation's fallback country.
            return ("unknown", "unknown", "unknown");
        }
    }

    /// <summary>
    /// Reads the current user's Geo name and accepts only a string value. It returns null off
    /// Windows or on error, and the caller then drops that part.
    /// </summary>
    private static string? ReadGeoName()
    {
        try
        {
            if (!OperatingSystem.IsWindows())
            {
                return null;
            }

            using var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\International\Geo");
            return key?.GetValue("Name") as string;
        }
        catch
        {
            return null;
        }
    }

    private static string? ReadGeoNation()
    {
        try
        {
            if (!OperatingSystem.IsWindows())
            {
                return null;
            }

            using var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\International\Geo");
            // Nation goes through ToString, so a non-string registry value still yields text,
            // unlike Name above.
            return key?.GetValue("Nation")?.ToString();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the first result whose property is non-blank and is not one of the two placeholder
    /// strings skipped below. Off Windows it returns "n/a". With no usable value, or on any failure
    /// including the three-second query timeout, it returns "unknown". Each result object is
    /// disposed as it is visited.
    /// </summary>
    private static string ReadWmiFirst(string query, string property)
    {
        try
        {
            if (!OperatingSystem.IsWindows())
            {
                return "n/a";
            }

            using var searcher = new ManagementObjectSearcher(query)
            {
                Options = { Timeout = TimeSpan.FromSeconds(3) }
            };

            foreach (ManagementBaseObject item in searcher.Get())
            {
                using (item)
                {
                    var value = item[property]?.ToString()?.Trim();
                    if (!string.IsNullOrWhiteSpace(value) &&
                        !value.Equals("None", StringComparison.OrdinalIgnoreCase) &&
                        !value.Equals("To be filled by O.E.M.", StringComparison.OrdinalIgnoreCase))
                    {
                        return value;
                    }
                }
            }
        }
        catch
        {
            // Best-effort hardware fingerprint.
        }

        return "unknown";
    }

    /// <summary>
    /// Collects every drive's non-blank serial in WMI enumeration order and joins the
    /// case-insensitively distinct ones with "; ". That joined string goes into the machine id, so
    /// a different drive set or order changes it.
    /// </summary>
    private static string ReadPhysicalDiskSerials()
    {
        try
        {
            if (!OperatingSystem.IsWindows())
            {
                return "n/a";
            }

            var serials = new List<string>();
            using var searcher = new ManagementObjectSearcher(
                "SELECT SerialNumber, MediaType, InterfaceType FROM Win32_DiskDrive")
            {
                Options = { Timeout = TimeSpan.FromSeconds(3) }
            };

            foreach (ManagementBaseObject disk in searcher.Get())
            {
                using (disk)
                {
                    var serial = disk["SerialNumber"]?.ToString()?.Trim();
                    if (string.IsNullOrWhiteSpace(serial))
                    {
                        continue;
                    }

                    serials.Add(serial);
                }
            }

            // An empty list falls through to "unknown", the same result as a failed query.
            if (serials.Count > 0)
            {
                return string.Join("; ", serials.Distinct(StringComparer.OrdinalIgnoreCase));
            }
        }
        catch
        {
            // Disk serials are best-effort only.
        }

        return "unknown";
    }

    /// <summary>
    /// Reads install date, product id, digital product id and a composed version string from the
    /// Windows NT CurrentVersion registry key. Values assigned before any exception are kept,
    /// because the catch leaves the locals as they are.
    /// </summary>
    private static (string InstallDate, string ProductId, string DigitalProductId, string Version) ReadWindowsNtCurrentVersion()
    {
        var installDate = "unknown";
        var productId = "unknown";
        var digitalProductId = "unknown";
        // This initial value is returned off Windows, when the key is missing, or when an
        // exception occurs before the version is composed.
        var version = Environment.OSVersion.VersionString;

        try
        {
            if (!OperatingSystem.IsWindows())
            {
                return (installDate, productId, digitalProductId, version);
            }

            using var key = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            if (key is null)
            {
                return (installDate, productId, digitalProductId, version);
            }

            // InstallDate holds Unix seconds and may come back as int or long. It is formatted in
            // local time with invariant month names, so the text depends on the host's time zone.
            if (key.GetValue("InstallDate") is int installUnix)
            {
                installDate = DateTimeOffset.FromUnixTimeSeconds(installUnix)
                    .ToLocalTime()
                    .ToString("d MMM yyyy h:mm tt", CultureInfo.InvariantCulture);
            }
            else if (key.GetValue("InstallDate") is long installUnixLong)
            {
                installDate = DateTimeOffset.FromUnixTimeSeconds(installUnixLong)
                    .ToLocalTime()
                    .ToString("d MMM yyyy h:mm tt", CultureInfo.InvariantCulture);
            }

            productId = (key.GetValue("ProductId") as string)?.Trim() ?? productId;

            // Hex doubles the length, so truncating to 64 characters keeps only the first 32
            // bytes. Bytes beyond those do not affect the machine id.
            if (key.GetValue("DigitalProductId") is byte[] digitalBytes && digitalBytes.Length > 0)
            {
                digitalProductId = Convert.ToHexString(digitalBytes);
                if (digitalProductId.Length > 64)
                {
                    digitalProductId = digitalProductId[..64] + "…";
                }
            }

            var displayVersion = (key.GetValue("DisplayVersion") as string)?.Trim();
            var currentVersion = (key.GetValue("CurrentVersion") as string)?.Trim();
            var currentBuild = (key.GetValue("CurrentBuild") as string)?.Trim();
            // UBR is taken through ToString because it is not read as a string, unlike the other
            // values.
            var ubr = key.GetValue("UBR")?.ToString();
            var productName = (key.GetValue("ProductName") as string)?.Trim();

            // For example, build "12345" with UBR "6" gives "12345.6"; with no UBR the build
            // stands alone.
            var buildPart = string.IsNullOrWhiteSpace(ubr)
                ? currentBuild
                : $"{currentBuild}.{ubr}";

            var versionParts = new[]
            {
                productName,
                string.IsNullOrWhiteSpace(displayVersion) ? null : $"Version {displayVersion}",
                string.IsNullOrWhiteSpace(currentVersion) ? null : $"NT {currentVersion}",
                string.IsNullOrWhiteSpace(buildPart) ? null : $"Build {buildPart}"
            }.Where(s => !string.IsNullOrWhiteSpace(s));

            // Blank parts were filtered out, so a product name "P" with only display version "D"
            // gives "P · Version D".
            version = string.Join(" · ", versionParts);
            if (string.IsNullOrWhiteSpace(version))
            {
                version = Environment.OSVersion.VersionString;
            }
        }
        catch
        {
            // Best-effort hardware fingerprint.
        }

        return (installDate, productId, digitalProductId, version);
    }

    /// <summary>
    /// One labelled value produced by ToFacts.
    /// </summary>
    public sealed record HardwareFact(string Name, string Value);
}
