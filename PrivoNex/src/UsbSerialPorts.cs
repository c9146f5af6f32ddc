/*
 * Finds which current COM ports belong to a USB device with a given vendor and product ID, in two
 * independent ways. Find walks the registry's Enum tree, matches device key names against the IDs,
 * and reads PortName from each instance's Device Parameters. BetterFind instead queries WMI
 * Win32_PnPEntity, filters by device ID prefix and takes the COM name from the device's Name. Both
 * keep only names that SerialPort.GetPortNames lists right now.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace PrivoNex
{
    public static class UsbSerialPorts
    {
        public static List<string> Find(UsbID find)
        {
            var availablePorts = SerialPort.GetPortNames();
            // The unescaped '.' matches any one character, such as the '&' in "VID_1234&PID_5678".
            // The pattern is anchored only at the start, so keys with trailing parts such as
            // "&MI_00" also match.
            var deviceIdPattern = string.Format(@"^VID_{0}.PID_{1}", find.VendorId, find.ProductId);
            var usbDevice = new Regex(deviceIdPattern, RegexOptions.IgnoreCase);
            List<string> ports = new();

            var localMachine = Registry.LocalMachine;
            using var enumKey = localMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum");

            foreach (var enumKeyName in enumKey.GetSubKeyNames())
            {
                using var deviceKey = enumKey.OpenSubKey(enumKeyName);
                foreach (string deviceKeyName in deviceKey.GetSubKeyNames())
                {
                    if (usbDevice.Match(deviceKeyName).Success)
                    {
                        using RegistryKey deviceId = deviceKey.OpenSubKey(deviceKeyName);
                        foreach (var idName in deviceId.GetSubKeyNames())
                        {
                            using var id = deviceId.OpenSubKey(idName);
                            using var parameters = id.OpenSubKey("Device Parameters");
                            // Instances without Device Parameters are skipped, and a missing
                            // PortName yields null, which matches no listed port.
                            if (parameters is not null)
                            {
                                var port = (string)parameters.GetValue("PortName");
                                // Ports are not deduplicated, so a port reached through two
                                // matching keys is added twice.
                                if (availablePorts.Contains(port))
                                    ports.Add(port);
                            }
                        }
                    }
                }
            }
            return ports;
        }

        public static List<string> BetterFind(UsbID find)
        {
            var availablePorts = System.IO.Ports.SerialPort.GetPortNames();
            // This gives a prefix such as "USB\VID_1234&PID_5678", compared ignoring case, so
            // interface suffixes still match.
            var deviceIdConstant = $@"USB\VID_{find.VendorId}&PID_{find.ProductId}";
            System.Text.RegularExpressions.Regex portParser = new(@"COM\d+", RegexOptions.IgnoreCase);
            List<string> foundPorts = new();
            using (var searcher = new ManagementObjectSearcher("Select * From Win32_PnPEntity"))
            using (var devices = searcher.Get())
                foreach (ManagementBaseObject device in devices)
                {
                    string deviceId = device.GetPropertyValue("DeviceId").ToString();
                    if (!deviceId.StartsWith(deviceIdConstant, System.StringComparison.OrdinalIgnoreCase))
                        continue;
                    string caption = device.GetPropertyValue("Name").ToString();
                    string description = device.GetPropertyValue("Description").ToString();
                    // A Name such as "USB Serial Device (COM3)" yields "COM3". Only the first
                    // match is used, and this match is case-sensitive.
                    var match = Regex.Match(caption, @"COM\d+");
                    if (match.Success)
                    {
                        string port = match.Groups[0].Value;
                        if (availablePorts.Contains(port))
                            foundPorts.Add(port);
                    }
                }
            return foundPorts;
        }
    }
}
