using System.Net;
using Microsoft.Win32;

namespace MessageObject.Helpers
{
    /// <summary>
    /// IE's trusted sites (zone 2) in the current user's ZoneMap.
    /// </summary>
    public class TrustSiteHelper
    {
        private const string ZoneMap = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\";
        private const int TrustedZone = 2;

        private static System.Uri Parse(string url)
        {
            return new System.Uri(url.Contains("://") ? url : "http://" + url);
        }

        private static bool IsAddress(System.Uri uri)
        {
            IPAddress address;
            // IP literals go under Ranges, host names under Domains.
            return IPAddress.TryParse(uri.Host, out address);
        }

        public static void addTrustSite(string url)
        {
            System.Uri uri = Parse(url);
            if (IsAddress(uri))
            {
                using (RegistryKey ranges = Registry.CurrentUser.CreateSubKey(ZoneMap + "Ranges"))
                {
                    int n = 1;
                    // Takes the lowest free number: with Range1 and Range3 present, the new key is
                    // Range2. Adding an address twice gives two keys.
                    while (ranges.OpenSubKey("Range" + n) != null)
                    {
                        n++;
                    }
                    using (RegistryKey range = ranges.CreateSubKey("Range" + n))
                    {
                        range.SetValue(":Range", uri.Host);
                        // The scheme's value set to 2 puts the address in Trusted sites.
                        range.SetValue(uri.Scheme, TrustedZone, RegistryValueKind.DWord);
                    }
                }
            }
            else
            {
                using (RegistryKey domain = Registry.CurrentUser.CreateSubKey(ZoneMap + "Domains\\" + uri.Host))
                {
                    domain.SetValue(uri.Scheme, TrustedZone, RegistryValueKind.DWord);
                }
            }
        }

        public static void deleteTrustSite(string url)
        {
            System.Uri uri = Parse(url);
            if (IsAddress(uri))
            {
                using (RegistryKey ranges = Registry.CurrentUser.CreateSubKey(ZoneMap + "Ranges"))
                {
                    foreach (string name in ranges.GetSubKeyNames())
                    {
                        object address;
                        using (RegistryKey range = ranges.OpenSubKey(name))
                        {
                            address = range.GetValue(":Range");
                        }
                        // Equals needs a :Range string identical to the host, so keys without one
                        // are kept. Every duplicate is removed.
                        if (uri.Host.Equals(address))
                        {
                            ranges.DeleteSubKeyTree(name);
                        }
                    }
                }
            }
            else
            {
                using (RegistryKey domains = Registry.CurrentUser.CreateSubKey(ZoneMap + "Domains"))
                {
                    // With false, a host that was never added is no error. All schemes of the host
                    // go.
                    domains.DeleteSubKeyTree(uri.Host, false);
                }
            }
        }
    }
}
