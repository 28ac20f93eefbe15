/*
 * Gathers machine, user and session details once, at construction, and exposes them as read-only
 * strings named after the HMRC fraud prevention headers. The constructor calls one private getter
 * per value. Every getter except the MAC address one catches and logs its own exception and
 * returns an empty string, so a failing source blanks only that value. Device ID, licence and
 * version come from the injected repository, the licence service and the UI executable; the rest
 * come from WPF, Windows Forms, DNS, network adapters and WMI. Local IPs and the timestamp are
 * recomputed on every read, and ToKeyValuePairs packs the values into header name/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;

namespace SolneTra.Hmrc.Api
{
    /// <summary>
    /// Immutable after construction, apart from the two computed properties, so one instance
    /// supplies the same header values for every request that uses it.
    /// </summary>
    class ApiSystemProperties
    {
        /// <summary>
        /// Used raw as the product name and as the left-hand key in the licence and version values,
        /// for example "MTD%20SolneTra=..." once escaped.
        /// </summary>
        private const string SoftwareName = "MTD SolneTra";
        private readonly ILogger logger;

        public ApiSystemProperties(ILogger logger, ILicenceService licenceService, IDataRepository dataRepository)
        {
            // Must be assigned before any getter runs, because every catch block logs through it;
            // a null logger there would throw from inside the catch.
            this.logger = logger;

            ConnectionMethod = "DESKTOP_APP_DIRECT";
            // The value is escaped here rather than in GetDeviceId, and is empty when no device
            // record exists or the lookup fails.
            DeviceId = Uri.EscapeDataString(GetDeviceId(dataRepository));
            // GetMacAddress has no try/catch, so an exception from the adapter query leaves the
            // constructor rather than yielding an empty value.
            MacAddress = GetMacAddress();
            MultiFactor = string.Empty;
            ScreensDetails = GetScreenDetails();
            LocalTimeZone = GetTimeZoneAsUtc();
            UserAgent = GetAgent();
            UserId = "os=" + Uri.EscapeDataString(Environment.UserName);
            WindowSize = GetWindowSize();
            // WPF's main window is tried first; the primary screen's working area is used only
            // when that gives an empty string.
            if (string.IsNullOrEmpty(WindowSize))
                WindowSize = GetWindowSizeDefault();

            // Only a VAT licence is looked up, so the value is empty when the active licences
            // include none of that type.
            VendorLicenceId = GetLicenseId(licenceService, LicenceType.VAT);
            ProductName = Uri.EscapeDataString(SoftwareName);
            VendorVersion = GetFileVersion();

            
            // LocalIP and GetLocalTimeStamp are evaluated at this point only for the log, and are
            // evaluated again whenever they are read later.
            logger.Info("Gov-Client-Connection-Method: {0}", ConnectionMethod);
            logger.Info("Gov-Client-Device-ID: {0}", DeviceId);
            logger.Info("Gov-Client-Local-IPs: {0}", LocalIP);
            logger.Info("Gov-Client-Local-IPs-Timestamp: {0}", GetLocalTimeStamp);
            logger.Info("Gov-Client-MAC-Addresses: {0}", MacAddress);
            logger.Info("Gov-Client-Multi-Factor: {0}", MultiFactor);
            logger.Info("Gov-Client-Screens: {0}", ScreensDetails);
            logger.Info("Gov-Client-Timezone: {0}", LocalTimeZone);
            logger.Info("Gov-Client-User-Agent: {0}", UserAgent);
            logger.Info("Gov-Client-User-IDs: {0}", UserId);
            logger.Info("Gov-Client-Window-Size: {0}", WindowSize);
            logger.Info("Gov-Vendor-License-IDs: {0}", VendorLicenceId);
            logger.Info("Gov-Vendor-Product-Name: {0}", ProductName);
            logger.Info("Gov-Vendor-Version: {0}", VendorVersion);
}

        /// <summary>
        /// Converts the current local time to UTC and formats it with literal separators and
        /// milliseconds plus a trailing Z, so the result never depends on culture settings.
        /// </summary>
        public string GetLocalTimeStamp
        {
            get
            {
                DateTime dateTimeNow = DateTime.Now;
                dateTimeNow = dateTimeNow.ToUniversalTime();
                return dateTimeNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'");
            }
        }

        /// <summary>
        /// Returns "width=W&amp;height=H" from the WPF main window's actual size, or empty when
        /// there is no window or WPF throws.
        /// </summary>
        private string GetWindowSize()
        {
            string result = string.Empty;

            try
            {
                // A local function, so that where WPF cannot load (as under Mono) the failure is caught here.
                string MainWindowSize()
                {
                    Window win = System.Windows.Application.Current.MainWindow;
                    // MainWindow is null before any window has been shown; the empty result then
                    // makes the constructor use the screen-based default.
                    return win != null ? $"width={win.ActualWidth}&height={win.ActualHeight}" : string.Empty;
                }
                result = MainWindowSize();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// Fallback window size taken from a screen's working area, which excludes the taskbar,
        /// rather than from its full bounds.
        /// </summary>
        private string GetWindowSizeDefault()
        {
            string result = string.Empty;

            try
            {
                if (Screen.AllScreens.Any())
                {
                    var primaryScreen = Screen.AllScreens.FirstOrDefault(x => x.Primary);
                    // When no screen is flagged primary, the first screen listed is used, so a
                    // non-empty screen list always gives a result.
                    if (primaryScreen == null)
                        primaryScreen = Screen.AllScreens.First();
                    result = $"width={primaryScreen.WorkingArea.Width}&height={primaryScreen.WorkingArea.Height}";
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            return result;
        }

        private string GetLocalIPAddress()
        {
            string ipAddress = string.Empty;
            try
            {
                var validIps =  Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where( x => x.AddressFamily == AddressFamily.InterNetwork);
                ipAddress = string.Join(",", validIps.Select(x => Uri.EscapeDataString(x.ToString())));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            return ipAddress;
        }

        /// <summary>
        /// Builds a comma-separated list of adapter hardware addresses, each as hyphenated
        /// upper-case hex, for example bytes 00 1A 2B give "00-1A-2B".
        /// </summary>
        private string GetMacAddress()
        {
            StringBuilder addressString = new StringBuilder();

            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            if (networkInterfaces == null || networkInterfaces.Length < 1)
                return string.Empty;

            foreach (NetworkInterface adapter in networkInterfaces)
            {
                byte[] address = adapter.GetPhysicalAddress().GetAddressBytes();

                // A comma goes in only when this adapter has an address and the list already holds
                // text. Adapters with no physical address, such as loopback, therefore add neither
                // text nor a separator.
                if (address.Length > 0 && !string.IsNullOrEmpty(addressString.ToString()))
                    addressString.Append(",");

                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < address.Length; i++)
                {
                    builder.Append(address[i].ToString("X2"));
                    if (i != address.Length - 1)
                        builder.Append("-");
                }

                addressString.Append(Uri.EscapeDataString(builder.ToString()));
            }

            return addressString.ToString();
        }

        public string ConnectionMethod { get; }

        public string DeviceId { get; }

        /// <summary>
        /// Reads the device record for this machine name, blocking on the async call. If the record
        /// has no ID, a new GUID is created and saved, so later runs reuse the same ID.
        /// </summary>
        private string GetDeviceId(IDataRepository dataRepository)
        {
            string id = string.Empty;

            try
            {
                var deviceDetails = dataRepository.Users.GetDeviceDetailsAsync(Environment.MachineName).Result;
                if (deviceDetails != null)
                {
                    if (string.IsNullOrEmpty(deviceDetails.DeviceId))
                    {
                        deviceDetails.DeviceId = Guid.NewGuid().ToString();
                        // The update is keyed by the record's DeviceName, not by
                        // Environment.MachineName, though the lookup used the latter.
                        dataRepository.Users.UpdateDeviceId(deviceDetails.DeviceName, deviceDetails.DeviceId);
                    }

                    id = deviceDetails.DeviceId;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            return id;
        }

        /// <summary>
        /// Holds "os=" followed by the escaped Windows user name, for example "os=jo%20smith" for a
        /// name containing a space.
        /// </summary>
        public string UserId { get; }

        private string GetTimeZoneAsUtc()
        {
            string timeZone = string.Empty;

            try
            {
                var offSet = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                // The "hh\:mm" TimeSpan format drops the sign, so it is added by hand: an offset
                // of -5 hours gives "UTC-05:00", and +5:30 gives "UTC+05:30".
                timeZone = $"UTC{(offSet < TimeSpan.Zero ? "-" : "+")}{offSet.ToString("hh\\:mm")}";
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            return timeZone;
        }

        public string LocalTimeZone { get; }

        /// <summary>
        /// Recomputed on each read, so a network change after construction shows up here but not in
        /// the values cached by the constructor.
        /// </summary>
        public string LocalIP => GetLocalIPAddress();

        private string GetScreenDetails()
        {
            string info = string.Empty;

            try
            {
                // Reads a non-public static WPF property by reflection. If it is missing, an
                // exception is logged and the screen string stays empty.
                // A local function, so that where WPF cannot load (as under Mono) the failure is caught here.
                int Dpi() => (int)typeof(SystemParameters).GetProperty("Dpi", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null, null);
                var dpi = Dpi();

                // The scale is relative to 96 DPI: 144 DPI gives 1.5 and 120 DPI gives 1.25. The
                // same factor is applied to every screen.
                double scale = (double)(decimal.Divide(dpi, 96));
                // Each screen adds "width=...&height=...&scaling-factor=...&colour-depth=...,"
                // using its full bounds, and the last comma is trimmed below.
                foreach (Screen screen in Screen.AllScreens)
                    info += $"width={screen.Bounds.Width}&height={screen.Bounds.Height}&scaling-factor={scale}&colour-depth={screen.BitsPerPixel},";

                if (info.EndsWith(","))
                    info = info.Remove(info.Length - 1);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            return info;
        }

        public string ScreensDetails { get; }

        public string ColourDepth { get; }

        public string VendorLicenceId { get; }

        public string WindowSize { get; }

        public string UserAgent { get; }

        public string VendorVersion { get; }

        public string MultiFactor { get; }

        public string MacAddress { get; }

        /// <summary>
        /// Produces "name=hash", with both parts escaped and the hash taken from the licence's
        /// VisibleId, for the first active licence of the given type.
        /// </summary>
        private string GetLicenseId(ILicenceService licenceService, LicenceType type)
        {
            string result = string.Empty;

            try
            {
                var licences = licenceService.GetActiveLicencesAsync().Result;
                if (licences != null)
                {
                    var licence = licences.FirstOrDefault(x => x.LicenceType == type);
                    if (licence != null)
                        result = $"{Uri.EscapeDataString(SoftwareName)}={Uri.EscapeDataString(SolneTraFunctions.HashString(licence.VisibleId))}";
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// Builds an escaped query string of OS family, OS version, manufacturer and model from two
        /// WMI queries. If either query or a property read throws, the whole agent becomes empty.
        /// </summary>
        private string GetAgent()
        {
            string agent = string.Empty;

            try
            {
                string osFamily = "Windows";
                string osVersion = string.Empty;

                using (ManagementObjectSearcher worker = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                {
                    var results = worker.Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("Caption"));
                    var name = results.FirstOrDefault()?.ToString();
                    if (name != null)
                        osVersion = name.Replace("Microsoft", string.Empty).Replace("Windows", string.Empty).Trim();
                }

                string deviceManufacturer = string.Empty;
                string deviceModel = string.Empty;
                using (ManagementObjectSearcher worker = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
                {
                    // If several objects are returned, the last one's values win. A null
                    // Manufacturer or Model makes ToString throw, which is caught below and
                    // empties the agent.
                    foreach (var queryObj in worker.Get())
                    {
                        if (queryObj != null)
                        {
                            deviceManufacturer = queryObj["Manufacturer"].ToString();
                            deviceModel = queryObj["Model"].ToString();
                        }
                    }
                }

                // A blank but readable manufacturer or model is reported as "Not set" rather than
                // as an empty value.
                if (string.IsNullOrEmpty(deviceManufacturer))
                    deviceManufacturer = "Not set";
                if (string.IsNullOrEmpty(deviceModel))
                    deviceModel = "Not set";


                agent = $"{Uri.EscapeDataString("os-family")}={Uri.EscapeDataString(osFamily)}&{Uri.EscapeDataString("os-version")}={Uri.EscapeDataString(osVersion)}&{Uri.EscapeDataString("device-manufacturer")}={Uri.EscapeDataString(deviceManufacturer)}&{Uri.EscapeDataString("device-model")}={Uri.EscapeDataString(deviceModel)}";
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            return agent;
        }

        /// <summary>
        /// Reads the product version of the UI executable in this assembly's directory and returns
        /// "name=version", or empty when the file is missing or its version cannot be read.
        /// </summary>
        private string GetFileVersion()
        {
            try
            {
                // CodeBase is a file URI, so it is passed through Uri.LocalPath to get a path that
                // Path methods accept.
                var path = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                var fullpath = System.IO.Path.Combine(path, "SolneTra.Desktop.UI.exe");
                if (System.IO.File.Exists(fullpath))
                {
                    var fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(fullpath);
                    return $"{Uri.EscapeDataString(SoftwareName)}={Uri.EscapeDataString(fileVersionInfo.ProductVersion)}";
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Holds twelve header pairs. The product name and the local IPs timestamp are logged by
        /// the constructor but left out here, and LocalIP is re-resolved on each call.
        /// </summary>
        public List<KeyValuePair<string, string>> ToKeyValuePairs()
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Gov-Client-Connection-Method", ConnectionMethod),
                new KeyValuePair<string, string>("Gov-Client-Device-ID", DeviceId),
                new KeyValuePair<string, string>("Gov-Client-User-IDs", UserId),
                new KeyValuePair<string, string>("Gov-Client-Timezone", LocalTimeZone),
                new KeyValuePair<string, string>("Gov-Client-Local-IPs", LocalIP),
                new KeyValuePair<string, string>("Gov-Client-Screens", ScreensDetails),
                new KeyValuePair<string, string>("Gov-Client-Window-Size", WindowSize),
                new KeyValuePair<string, string>("Gov-Client-User-Agent", UserAgent),
                new KeyValuePair<string, string>("Gov-Client-Multi-Factor", MultiFactor),
                new KeyValuePair<string, string>("Gov-Vendor-Version", VendorVersion),
                new KeyValuePair<string, string>("Gov-Vendor-License-IDs", VendorLicenceId),
                new KeyValuePair<string, string>("Gov-Client-MAC-Addresses", MacAddress),

            };
        }

        public string ProductName { get; }

        /// <summary>
        /// Returns the same locally resolved IPv4 list as LocalIP, recomputed on every read.
        /// </summary>
        public string VendorPublicIP => LocalIP;
    }
}
