/*
 * Static helpers for an XNA-framework game running on Android: storage paths and free space,
 * network adapter discovery and bind-address choice, XML serialization, file hashing,
 * main-assembly lookup, process exit and restart, zip extraction, and colour, string and argument
 * parsing. Several helpers share static state. The main assembly cached by GetAssembly names the
 * folder that GetPreferredAppDirectory builds. The storage preference is read from shared
 * preferences once per process. A shutdown flag with a timestamp debounces KillProcess restarts.
 * Network helpers enumerate .NET NetworkInterface addresses and then match them against Java
 * NetworkInterface entries to get MAC strings. Many helpers catch exceptions and return an empty
 * string, null, false or zero, often logging through GetLogger.
 */
#region using statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Easy.Logger;
using Android.App;
using Android.Content;
using Java.Net;
using Java.Util;
using Debug = System.Diagnostics.Debug;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;
using Application = Android.App.Application;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using Android.Preferences;
using Android.OS;
using Microsoft.Xna.Framework.Graphics;
using Size = System.Drawing.Size;
using log4net;
using System.Xml.Serialization;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using Schema = System.Xml.Schema;
using Thread = System.Threading.Thread;
using Buffer = System.Buffer;
using File = System.IO.File;
using Android.Net.Wifi;
using Java.Nio.Channels;
#endregion

namespace CommonShared
{
    public static partial class MiscUtilityFunctions
    {
        /// <summary>
        /// The element name is inserted three times, giving a pattern that matches a numbered
        /// element such as &lt;DatabaseId&gt;42&lt;/DatabaseId&gt;, a doubled opening tag, or a
        /// self-closed tag; ToXmlNoDbIds applies it ignoring case.
        /// </summary>
        private static string DbIdRegexFilter = string.Format("<{0}>[0-9]*</{0}>|<{0}><{0}>|<{0}/>", "DatabaseId");
        /// <summary>
        /// Cache for the main application assembly, filled by GetAssembly on first need or assigned
        /// through the MainAppAssembly setter.
        /// </summary>
        private static Assembly _MainAppAssembly = null;
        
        /// <summary>
        /// Set on the first call to GetStoragePreferenceFromStartup, before the preference is read,
        /// so shared preferences are consulted at most once per process even when reading fails.
        /// </summary>
        private static bool _ReceivedStoragePreferenceOnce = false;
        /// <summary>
        /// Storage choice kept when the stored preference is missing or does not parse as a member
        /// name.
        /// </summary>
        private static SystemConfig.StoragePreferences _StoragePreference = SystemConfig.StoragePreferences.EXTERNAL;

        /// <summary>
        /// Network state as reported by callers through SetNetworkAvailable; nothing here measures
        /// it, and it starts as available.
        /// </summary>
        private static bool _NetworkAvailable = true;

        /// <summary>
        /// Set only when KillProcess begins a restart; with the start time below, it makes repeated
        /// restart requests inside the retry window do nothing.
        /// </summary>
        private static bool _AlreadyShuttingDown = false;
        private static DateTime _ShutDownInitiateTime;
        /// <summary>
        /// Compared in seconds against DateTime.UtcNow; once more than 10 seconds have passed since
        /// a restart began, KillProcess clears the flag and accepts a new request.
        /// </summary>
        private static double _ShutdownRetryTime = 10.0; //amount of time to wait before and still be able to try a restart request

        public delegate void ExitRequestDelegate();
        public static ExitRequestDelegate OnExitRequest;

        /// <summary>
        /// Chooses how KillProcess handles a non-restart exit: when true it sends the
        /// watchdog-disable broadcast instead of finishing the activity itself.
        /// </summary>
        public static bool WatchdogExists { get; set; } = false;
        /// <summary>
        /// Action of the ordered broadcast that KillProcess sends when WatchdogExists is true.
        /// </summary>
        public static string WatchdogDisableActionString { get; set; } = "WatchdogDisable";

        public static Assembly MainAppAssembly
        {
            get
            {
                // Lazy detection: if no loaded assembly matches, the field stays null and
                // detection runs again on the next access.
                if (_MainAppAssembly == null)
                {
                    GetAssembly();
                }

                return _MainAppAssembly;
            }

            set
            {
                // Assigning a non-null value skips stack-based detection, because GetAssembly
                // searches only while the field is null.
                _MainAppAssembly = value;
            }
        }

        /// <summary>
        /// Checks to see if this app has external read/write permissions.  
        /// Using external storage requires these permissions to use the functionality we have established with it.
        /// </summary>
        /// <returns>Returns if this app has external read/write permissions or not.</returns>
        public static bool ApplicationHasExternalReadWritePermissions()
        {
            // Both permissions must be granted; if either is denied, GetPreferredAppDirectory uses
            // internal storage whatever the stored preference says.
            return Game.Activity.ApplicationContext.CheckCallingOrSelfPermission(Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted
                && Game.Activity.ApplicationContext.CheckCallingOrSelfPermission(Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Granted;
        }

        /// <summary>
        /// This gets the preferred Content file directory path.  It'll be either external or internal.
        /// </summary>
        /// <returns>preferred directory path</returns>
        public static string GetPreferredAppDirectory()
        {
            string m_basedir = "\\";

            SystemConfig.StoragePreferences preference = GetStoragePreferenceFromStartup();

            // External storage needs both the permissions and a remembered EXTERNAL preference;
            // any other stored preference, or a missing permission, selects the internal root.
            if (ApplicationHasExternalReadWritePermissions() && preference == SystemConfig.StoragePreferences.EXTERNAL)
            {
                // The result ends with a separator, e.g. root /storage/emulated/0 and assembly
                // name MyApp give /storage/emulated/0/MyApp/.
                m_basedir = GetAndroidExternalStorage() + Path.DirectorySeparatorChar + MainAppAssembly.GetName().Name + Path.DirectorySeparatorChar;
            }
            else
            {
                m_basedir = GetAndroidInternalStorage() + Path.DirectorySeparatorChar + MainAppAssembly.GetName().Name + Path.DirectorySeparatorChar;
            }

            return m_basedir;
        }

        /// <summary>
        /// Reads LAST_KNOWN_STORAGE_PREFERENCE from the default shared preferences and caches it;
        /// later calls return the cached value even if the stored value changes. A missing key
        /// yields null, which TryParse rejects, so EXTERNAL remains.
        /// </summary>
        private static SystemConfig.StoragePreferences GetStoragePreferenceFromStartup()
        {
            if (!_ReceivedStoragePreferenceOnce)
            {
                _ReceivedStoragePreferenceOnce = true;

                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Game.Activity.ApplicationContext);

                try
                {
                    SystemConfig.StoragePreferences preference;
                    if (Enum.TryParse<SystemConfig.StoragePreferences>(prefs?.GetString("LAST_KNOWN_STORAGE_PREFERENCE", null), out preference))
                    {
                        _StoragePreference = preference;
                    }
                }
                catch { }
            }

            return _StoragePreference;
        }

        /// <summary>
        /// This gets the Android External Storage root path.
        /// </summary>
        /// <returns>Path of the External Storage</returns>
        public static string GetAndroidExternalStorage()
        {
            // Root of shared external storage; the per-application folder is appended by
            // GetPreferredAppDirectory.
            return Environment.ExternalStorageDirectory.AbsolutePath;
        }

        /// <summary>
        /// This gets the Android Internal Storage root path.
        /// </summary>
        /// <returns>Path of the Internal Storage</returns>
        public static string GetAndroidInternalStorage()
        {
            // The .NET ApplicationData special folder serves as the internal storage root.
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
        }
        
        /// <summary>
        /// Reports usable bytes on the volume holding the directory part of path, so
        /// /sdcard/app/log.txt measures /sdcard/app, and a folder path without a trailing separator
        /// measures its parent. Null or empty input, and any exception, give 0.
        /// </summary>
        public static long GetAvailableFreeSpace(String path)
        {
            long freeSpace = 0;
            try
            {
                if (!String.IsNullOrEmpty(path))
                {
                    // Java.IO.File is only used to query UsableSpace for that directory; nothing
                    // is created on disk.
                    var statFs = new Java.IO.File(Path.GetDirectoryName(path));
                    freeSpace = statFs.UsableSpace;
                }
            }
            catch (System.Exception)
            {
            }
            return freeSpace;
        }


        /// <summary>
        /// Convenience overload that discards the lists and returns only the joined strings and
        /// whether any IPv4 address was found.
        /// </summary>
        public static bool GetAllNetworkAdapters(ref string ipAddressesIn, ref string macAddressesIn)
        {
            List<String> ipAddressList = new List<string>();
            List<String> macAddressList = new List<string>();

            return GetAllNetworkAdapters(ref ipAddressesIn, ref macAddressesIn, ref ipAddressList, ref macAddressList);
        }

        /// <summary>
        /// Lists the IPv4 addresses of every adapter that is up, with their MAC addresses, and
        /// joins each list with ", " into the two strings. Returns true when an address was found.
        /// </summary>
        public static bool GetAllNetworkAdapters(ref string ipAddressesIn, ref string macAddressesIn, ref List<string> macAddressList, ref List<string> ipAddressList)
        {
            // Interfaces that are not Up are skipped. Each remaining unicast address goes through
            // GetMACFromAddressInfo, which appends the IP to the fourth parameter's list and its
            // MAC to the third's.
            foreach (var networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    continue;
                }

                foreach (var address in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    // An empty MAC is passed, so a MAC is looked up through the Java interfaces
                    // separately for each accepted address.
                    GetMACFromAddressInfo(ipAddressList, macAddressList, String.Empty, address);
                }
            }

            ipAddressesIn = String.Join(", ", ipAddressList);
            macAddressesIn = String.Join(", ", macAddressList);

            return ipAddressList.Count > 0;
        }

        #region Android Network Functions

        private static string byteIPAddressToString(byte[] ipAddr)
        {
            string address = string.Empty;

            if (ipAddr != null)
            {
                foreach (byte ipByte in ipAddr)
                {
                    if (address != string.Empty)
                    { address = address + "."; }

                    address = address + string.Format("{0}", ((uint)(ipByte)));
                }
            }

            return address;
        }

        /// <summary>
        /// Applies four filters in order: IPv4 only, not loopback, DNS-eligible (assumed true where
        /// unsupported) and not transient (assumed false where unsupported). A passing address is
        /// added to the IP list; its MAC is added only when one is found, so the two lists can
        /// differ in length.
        /// </summary>
        private static void GetMACFromAddressInfo(List<string> ipAddressList, List<string> macAddressList, string macAddress, System.Net.NetworkInformation.UnicastIPAddressInformation address)
        {
            if (address != null)
            {
                if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    if (!IPAddress.IsLoopback(address.Address))
                    {
                        if (GetAddressFlag(() => address.IsDnsEligible, true))
                        {
                            if (!GetAddressFlag(() => address.IsTransient, false))
                            {
                                ipAddressList.Add(address.Address.ToString());

                                if (String.IsNullOrEmpty(macAddress))
                                {
                                    macAddress = GetMacAddressAndroid(address.Address);
                                }

                                if (!String.IsNullOrEmpty(macAddress))
                                {
                                    macAddressList.Add(macAddress);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The DNS-eligible and transient flags are not available on every platform; where they
        /// are not, the given value is used.
        /// </summary>
        private static bool GetAddressFlag(Func<bool> flag, bool whenUnsupported)
        {
            try
            {
                // Reading the property inside the lambda makes PlatformNotSupportedException
                // surface within this try rather than at the call site.
                return flag();
            }
            catch (PlatformNotSupportedException)
            {
                return whenUnsupported;
            }
        }

        /// <summary>
        /// Walks every Java network interface and compares each bound address's HostAddress text
        /// with ipAddress.ToString(). The break leaves only the inner loop, so if several
        /// interfaces carry the address, the last one enumerated supplies the MAC; no match gives
        /// an empty string.
        /// </summary>
        private static string GetMacAddressAndroid(IPAddress ipAddress)
        {
            string macAddress = String.Empty;

            IEnumeration networkInterfaces = Java.Net.NetworkInterface.NetworkInterfaces;
            while(networkInterfaces.HasMoreElements)
            {
                Java.Net.NetworkInterface networkInterface = (Java.Net.NetworkInterface)networkInterfaces.NextElement();

                if (networkInterface != null)
                {
                    var addressInfo = networkInterface.InterfaceAddresses;
                    for(int i = 0; i < addressInfo.Count; i++)
                    {
                        if (String.Equals(addressInfo[i].Address.HostAddress, ipAddress.ToString()))
                        {
                            macAddress = getHexString(networkInterface.GetHardwareAddress());
                            break;
                        }
                    }
                }
            }

            return macAddress;
        }

        /// <summary>
        /// Formats each byte as two upper-case hex digits joined by colons, e.g. {0x0A,0x1B,0xFF}
        /// gives 0A:1B:FF; a null buffer gives an empty string.
        /// </summary>
        public static string getHexString(byte[] buf)
        {
            StringBuilder sb = new StringBuilder();
            if (buf != null)
            {
                foreach (Byte b in buf)
                {
                    sb.AppendFormat("{0,2}", b.ToString("x").PadLeft(2, '0'));
                    sb.Append(":");
                }
                // Drops the colon appended after the last byte.
                sb.Remove(sb.Length - 1, 1);
            }
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Stores the flag returned by IsNetworkAvailable and logs the new state to DebugLog.
        /// </summary>
        public static void SetNetworkAvailable(bool value)
        {
            _NetworkAvailable = value;

            ILog log = GetLogger("DebugLog");

            if (log != null)
            {
                log.Info(String.Format("NETWORK UPDATE: Network set to {0}.",
                    (_NetworkAvailable == true ? "Available" : "Unavailable")));
            }
        }

        public static bool IsNetworkAvailable()
        {
            return _NetworkAvailable;
        }

        /// <summary>
        /// Resolves networkBindAddress to a local address and returns that interface's hardware
        /// address through macAddress. Null or empty input becomes "any", and "Default" is replaced
        /// by the first qualifying IPv4 address. The Java interfaces are then searched for an exact
        /// textual match, which sets exactNicFound. Failing that, the candidate sharing the longest
        /// leading-byte prefix, or else the first IPv4 address seen, is written back as the bind
        /// address. Exceptions give false.
        /// </summary>
        public static bool FindNetworkAdapter(bool mcastOnlyBind, ref string networkBindAddress, ref byte[] macAddress, out bool exactNicFound)
        {
            exactNicFound = false;

            if ((String.IsNullOrEmpty(networkBindAddress)))
                networkBindAddress = "any";

            int numAdapters = 0;
            List<String> ipAddressList = new List<string>();

            // If the caller wants us to search for the default adapter we should
            // first enumerate all adapters that match our criteria. In this case
            // we're looking for an adapter that is up, supports NS, has an address
            // that is not a loopback address, and has a non-zero MAC address.
            if (networkBindAddress.Equals("Default", StringComparison.CurrentCultureIgnoreCase))
            {
                string ipAddresses = string.Empty;
                string macAddresses = string.Empty;

                List<string> tempIPAddressList = new List<string>();

                // The IP strings land in ipAddressList because it is passed in the last position;
                // the third list receives MAC strings and is not used afterwards.
                GetAllNetworkAdapters(ref ipAddresses, ref macAddresses, ref tempIPAddressList, ref ipAddressList);

                numAdapters = ipAddressList.Count;

                if (numAdapters <= 0)
                    return false;

                // The first qualifying address replaces "Default", so the search below treats it
                // like a caller-supplied address and can report an exact match.
                networkBindAddress = ipAddressList[0];
            }

            if (networkBindAddress.Equals("Any", StringComparison.CurrentCultureIgnoreCase))
            {
                if (ipAddressList.Count <= 0)
                    return false;

                return true;
            }

            bool found = false;

            try
            {
                IEnumeration interfaceEnumeration = Java.Net.NetworkInterface.NetworkInterfaces;
                if(!interfaceEnumeration.HasMoreElements)
                {
                    return found;
                }
                else
                {
                    // alternate holds the best fallback address, and difChar the index of the last
                    // leading byte it shares with the requested address; -1 means no prefix match
                    // has been recorded yet.
                    string alternate = null;
                    int difChar = -1;

                    // The loop ends as soon as an exact match is found; otherwise every interface
                    // is visited so that the best prefix match can be kept.
                    while(interfaceEnumeration.HasMoreElements && !exactNicFound)
                    {
                        Java.Net.NetworkInterface networkInterface = (Java.Net.NetworkInterface)interfaceEnumeration.NextElement();

                        // Only interfaces that are up, not loopback and not point-to-point are
                        // considered.
                        if(!(networkInterface.IsUp && !networkInterface.IsLoopback && !networkInterface.IsPointToPoint))
                        {
                            continue;
                        }

                        // With mcastOnlyBind true, interfaces without multicast support are
                        // skipped.
                        if(networkInterface.SupportsMulticast() || !mcastOnlyBind)
                        {
                            WifiManager wifi = (WifiManager)Application.Context.GetSystemService(Android.Content.Context.WifiService);

                            IList<InterfaceAddress> interfaceAddresses = networkInterface.InterfaceAddresses;
                            for(int index = 0; index < interfaceAddresses.Count; index++)
                            {
                                InterfaceAddress netAddress = interfaceAddresses[index];

                                if(netAddress != null)
                                {
                                    //skip these
                                    if (netAddress.Address.IsAnyLocalAddress || netAddress.Address.IsLoopbackAddress || netAddress.Address.IsLinkLocalAddress)
                                    {
                                        continue;
                                    }

                                    String ipAddress = netAddress.Address.HostAddress;
                                    // An empty HostAddress on an interface named wlan… is replaced
                                    // by the Wi-Fi DHCP address; other interfaces keep the empty
                                    // text, which cannot match the requested address.
                                    if(string.IsNullOrEmpty(ipAddress))
                                    {
                                        //if we're having troubles getting a network address from this adaptor, then we will grab it from another interface
                                        if (networkInterface.Name.StartsWith("wlan", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            if (wifi != null)
                                            {
                                                // The loop takes the lowest byte first, so
                                                // 0x0100A8C0 yields bytes C0, A8, 00, 01, formatted
                                                // as 192.168.0.1.
                                                int int_ip = wifi.DhcpInfo.IpAddress;
                                                byte[] byte_ip = new byte[4];
                                                for (int i = 0; i < 4; i++)
                                                {
                                                    byte_ip[i] = (byte)((int_ip >> i * 8) & 0xFF);
                                                }
                                                ipAddress = byteIPAddressToString(byte_ip);
                                            }
                                        }
                                        else if (networkInterface.Name.StartsWith("eth", StringComparison.CurrentCultureIgnoreCase))
                                        {

                                        }
                                    }

                                    if(networkBindAddress.Length == 0)
                                    {
                                        if(netAddress.Broadcast != null)
                                        {
                                            networkBindAddress = netAddress.Address.HostAddress;
                                            macAddress = networkInterface.GetHardwareAddress();
                                            found = true;
                                            break;
                                        }
                                        continue;
                                    }

                                    // On an exact textual match, the bind address stays as given
                                    // and exactNicFound stops the outer loop.
                                    if (ipAddress == networkBindAddress)
                                    {
                                        exactNicFound = true;
                                        macAddress = networkInterface.GetHardwareAddress();
                                        found = true;
                                        break;
                                    }

                                    IPAddress check;

                                    /*
                                        This code will try to select a default network adapter
                                        by matching a prefix. This will mean that if you've got
                                        two or more adapters and you didn't specify which one
                                        to use we can try to create the socket on the adapter
                                        that has the most number of prefix matching the client.
                                     * 
                                     * example  Client request IP:         10.56.0.15
                                     *          IPMCAST Server IP options:      10.0.0.15
                                     *                                          10.56.0.23
                                     *                                          10.56.15.15
                                     *                                          172.16.59.7
                                     *                                          172.17.129.12
                                     *                                          172.17.129.90
                                     *                                          
                                     *          In this example we would want this function to pick
                                     *          IPMCAST Server IP: 10.56.0.23, is it closest in order of prefix
                                     *          with thee IP address the client is requesting from.
                                    */
                                    if (IPAddress.TryParse(networkBindAddress, out check))
                                    {
                                        // Only the first four bytes are compared, so for an IPv6
                                        // candidate the test looks at the start of its 16-byte
                                        // address.
                                        byte[] targetBytes = netAddress.Address.GetAddress();
                                        byte[] list2 = check.GetAddressBytes();

                                        for (int p = 0; p < 4; p++)
                                        {
                                            if ((targetBytes != null) && (targetBytes[p] == list2[p]))
                                            {
                                                // A candidate replaces the current alternate only
                                                // when it matches at a byte index beyond difChar,
                                                // that is, when it shares a longer leading prefix.
                                                if (((p > difChar)))
                                                {
                                                    alternate = netAddress.Address.HostAddress;
                                                    difChar = p;
                                                    macAddress = networkInterface.GetHardwareAddress();
                                                    // Extends difChar over the following bytes that also
                                                    // match, so difChar ends on the last byte of the
                                                    // shared prefix.
                                                    for (int q = p + 1; q < 4; q++)
                                                    {
                                                        if (list2[q] != targetBytes[q])
                                                            break;
                                                        difChar = q;
                                                    }
                                                }
                                                continue;
                                            }
                                            // Check if we were unable to find an adapter that is a good prefix match, we would
                                            // prefer to use an IPv4 address if one exists instead of an IPv6 address
                                            if (difChar != -1 || p != 0 || alternate != null || !(netAddress.Address is Java.Net.Inet4Address))
                                            {
                                                break;
                                            }

                                            // Reached only for an IPv4 candidate whose first byte
                                            // differs while nothing has been recorded; it becomes
                                            // the fallback without setting difChar, so any later
                                            // prefix match still replaces it.
                                            alternate = netAddress.Address.HostAddress;
                                            macAddress = networkInterface.GetHardwareAddress();
                                        }
                                    }
                                    else if (alternate == null)
                                    {
                                        // When the requested address does not parse as an IP, the
                                        // first IPv4 address met becomes the fallback.
                                        if (netAddress.Address is Java.Net.Inet4Address)
                                        {
                                            alternate = netAddress.Address.HostAddress;
                                            macAddress = networkInterface.GetHardwareAddress();
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    // A null entry in the address list ends the whole search at
                                    // once with the current result; the alternate fallback below
                                    // is not applied.
                                    return found;
                                }
                            }
                        }
                    }

                    // Without an exact match, the best fallback becomes the bind address;
                    // macAddress already holds its interface's hardware address, stored when it
                    // was chosen.
                    if (!found && (alternate != null))
                    {
                        networkBindAddress = alternate;
                        found = true;
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return found;
        }

        #endregion

        #region File/Directory Management Functions

        /// <summary>
        /// Reads the entire file into memory and hashes it with ZalvatroMD5, returning the hex
        /// text. The file is opened read-only with read sharing, so other readers may keep it open.
        /// Any failure, a missing file included, returns an empty string.
        /// </summary>
        public static string CalculateMD5Hash(string path)
        {

            string md5String = String.Empty;
            try
            {
                using (var fs = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                using (
                    var ms = new MemoryStream())
                {
                    // The raw file bytes are hashed.
                    fs.CopyTo(ms);
                    md5String = ZalvatroMD5.ToHexString(ZalvatroMD5.ComputeMD5(ms.ToArray()));
                }
            }
            catch
            {
                return string.Empty;
            }
            return md5String;
        }

        /// <summary>
        /// Hashes from the stream's current position to its end. The stream is not closed, so the
        /// caller keeps ownership, and its position is left at the end.
        /// </summary>
        public static string CalculateMD5Hash(System.IO.FileStream fs)
        {
            string md5String = String.Empty;
            try
            {
                // The raw file bytes are hashed.
                using (var ms = new MemoryStream())
                {
                    fs.CopyTo(ms);
                    md5String = ZalvatroMD5.ToHexString(ZalvatroMD5.ComputeMD5(ms.ToArray()));
                }
            }
            catch
            {
                return string.Empty;
            }
            return md5String;
        }

        /// <summary>
        /// Serializes obj with the serializer SerializerBuilder gives for its runtime type and type
        /// name; omitHeader drops the XML declaration. A null obj or any serialization error is
        /// written to the console and yields an empty string.
        /// </summary>
        public static string ToXml(Object obj, bool omitHeader, bool removeNamespaces)
        {
            string xml = "";
            StringWriter sw = new StringWriter();
            try
            {
                var ns = new XmlSerializerNamespaces();
                // This single mapping of an empty prefix to an empty namespace, passed only when
                // removeNamespaces is true, keeps XmlSerializer from writing its default xsi and
                // xsd declarations.
                ns.Add("", "");

                XmlSerializer serializer = SerializerBuilder.GetSerializer(obj.GetType(), obj.GetType().Name);
                sw = new StringWriter();

                XmlWriterSettings settings = new XmlWriterSettings() { OmitXmlDeclaration = omitHeader };
                XmlWriter tw = XmlWriter.Create(sw, settings);

                if (removeNamespaces == true)
                {
                    serializer.Serialize(tw, obj, ns);
                }
                else
                {
                    serializer.Serialize(tw, obj);
                }

                xml = sw.GetStringBuilder().ToString();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(String.Format("Could not convert string to XML in ToXml() function in MiscUtilityFunctions.cs  {0}", ex));
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }
            return xml;
        }

        /// <summary>
        /// Serializes an object to XML and filters/removes Database Ids.  This is used when calculating CRCs.
        /// </summary>
        /// <param name="obj">Object to serialize to XML</param>
        /// <param name="omitHeader"></param>
        /// <param name="removeNamespaces"></param>
        /// <returns>Serialized Object (as XML) with Database Ids removed.</returns>
        public static string ToXmlNoDbIds(object obj, bool omitHeader, bool removeNamespaces)
        {
            string xml = ToXml(obj, omitHeader, removeNamespaces);

            // Stays empty when ToXml returned nothing, so callers get an empty string rather than
            // an exception.
            string result = string.Empty;

            // Filter out DatabaseId
            if (!String.IsNullOrEmpty(xml))
            {
                // Regex Scenarios
                // "<DatabaseId>0</DatabaseId>" -- just in case this method is called on a top level
                // "<DatabaseId><DatabaseId>" -- bad serialized item
                // "<DatabaseId/>" -- empty elements are written this way by ToXml()
                result = Regex.Replace(xml, DbIdRegexFilter, string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }

            return result;
        }

        /// <summary>
        /// Attempts to deserialize a string xml into the output object of type T.
        /// Returns false if unable to deserialize for any reason.
        /// </summary>
        public static bool TryLoadXmlFromString<T>(string xml, out T outVal)
        {
            bool success = false;

            outVal = default(T);

            try
            {
                // A fresh XmlSerializer for T is built on each call, unlike ToXml and GetClass,
                // which get theirs from SerializerBuilder. Null or empty xml, and any
                // deserialization error, leave outVal at default(T) and return false.
                if (!String.IsNullOrEmpty(xml))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    using (TextReader reader = new StringReader(xml))
                    {
                        outVal = (T)serializer.Deserialize(reader);

                        success = true;
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return success;
        }
        #endregion

        /// <summary>
        /// Returns the input string with all of its center characters replaced with censorChar.  If there are 2 or less characters, just returns input string.
        /// </summary>
        /// <param name="str">The string to censor</param>
        /// <param name="censorChar">The character to replace the center characters with.</param>
        /// <returns></returns>
        public static string CensorCenterCharacters(string str, char censorChar)
        {
            // Keeps the first and last characters and fills the middle with one censorChar per
            // removed character, so the length is kept. Example: "Robert" has four middle
            // characters; removing them gives "Rt", and four inserts at index 1 give "R****t".
            string censoredName = str;

            if (censoredName.Length > 2)
            {
                int charsToRemove = censoredName.Length - 2;
                censoredName = censoredName.Remove(1, charsToRemove);
                for (int i = 0; i < charsToRemove; i++)
                {
                    censoredName = censoredName.Insert(1, censorChar.ToString());
                }
            }

            return censoredName;
        }

        #region Process and Webservice Methods

        /// <summary>
        /// Reads "Kiosk Mode" as a string, defaulting to "False"; a value that is not a boolean
        /// string leaves kiosk mode off. If reading throws, for instance because the key holds a
        /// non-string type, the error is logged and the key is removed, so later reads fall back to
        /// the default.
        /// </summary>
        public static bool IsKioskModeEnabled()
        {
            bool enabled = false;

            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            try
            {
                bool kioskMode;
                if (Boolean.TryParse(prefs?.GetString("Kiosk Mode", Boolean.FalseString), out kioskMode))
                {
                    enabled = kioskMode;
                }
            }
            catch (System.Exception e)
            {
                GetLogger("DebugLog")?.Error(e);
                // Just incase there is a bad value in there.
                ISharedPreferencesEditor editor = prefs?.Edit();
                editor?.Remove("Kiosk Mode");
                editor?.Commit();
            }

            return enabled;
        }

        /// <summary>
        /// This kills the process on the android OS
        /// </summary>
        public static void KillProcess(ILog log, bool restart)
        {
            try
            {
                // A restart in progress blocks further requests until more than _ShutdownRetryTime
                // seconds have passed. Only the restart branch sets the flag, so plain exit
                // requests are never held back by an earlier plain exit.
                if (_AlreadyShuttingDown)
                {
                    if ((DateTime.UtcNow - _ShutDownInitiateTime).TotalSeconds > _ShutdownRetryTime)
                    {
                        _AlreadyShuttingDown = false;
                    }
                }

                if (!_AlreadyShuttingDown)
                {
                    if (restart == true)
                    {
                        _AlreadyShuttingDown = true;
                        _ShutDownInitiateTime = DateTime.UtcNow;

                        if (log != null)
                        { log.Debug("Attempting Application Restart"); }

                        var activity = Game.Activity;
                        var ctx = activity?.ApplicationContext;
                        if (activity != null && ctx != null)
                        {
                            // The restart is delivered as a broadcast with this action, scheduled
                            // through AlarmManager rather than sent at once, so it can fire after
                            // the activity has finished.
                            var restartIntent = new Intent("AndroidContentPlayerRestart");

                            restartIntent.AddFlags(ActivityFlags.NewTask);

                            PendingIntent intent = PendingIntent.GetBroadcast(ctx, 0x52C,
                                restartIntent, PendingIntentFlags.CancelCurrent);

                            PendingIntent pendingIntent = PendingIntent.GetBroadcast(ctx, 0x52C,
                                restartIntent, PendingIntentFlags.CancelCurrent);

                            AlarmManager mgr = (AlarmManager)ctx.GetSystemService(Android.Content.Context.AlarmService);

                            mgr.Set(AlarmType.Rtc, DateTime.Now.Millisecond + 3000, intent);

                            var calendar = Java.Util.Calendar.Instance;
                            // RTC alarm at the current wall-clock time from Calendar plus 3000 ms,
                            // so the broadcast fires about three seconds after this call.
                            mgr.Set(AlarmType.Rtc, calendar.TimeInMillis + 3000, pendingIntent);

                            if (log != null) { log.Debug("Exiting App, based on termination request. App will automatically restart"); }

                            // The activity is finished only after the alarms are registered with
                            // the system service.
                            activity.Finish();
                        }
                        else
                        {
                            if (log != null) { log.Debug("not able to restart application, Context/Activity null"); }
                        }
                    }
                    else
                    {
                        // With a watchdog present, only the disable broadcast is sent and the
                        // activity is not finished here; without one, the activity is finished and
                        // nothing is scheduled.
                        if (WatchdogExists == true)
                        {
                            if (log != null) { log.Debug("Shutting down watchdog and exiting app, based on termination request. App will not restart"); }

                            Intent watchdogIntent = new Intent(WatchdogDisableActionString);
                            Game.Activity.SendOrderedBroadcast(watchdogIntent, null);
                        }
                        else
                        {
                            Game.Activity.Finish();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                if (log != null)
                { log.Error("Error trying to restart the process", e); }
            }
        }

        #endregion

        

        #region General Usage XMLize functions

        /// <summary>
        /// Parses the tag text in objectHeader and copies each attribute, by name and value, onto
        /// the element currently open in writer. With XmlResolver null, no external resource is
        /// resolved. A parse error is logged and keeps the attributes already written.
        /// </summary>
        private static void AddItemAttributes(XmlWriter writer, string objectHeader)
        {
            try
            {
                using (XmlTextReader xmlr = new XmlTextReader(new StringReader(objectHeader)))
                {
                    xmlr.XmlResolver = null;

                    if (xmlr.Read())
                    {
                        if (xmlr.MoveToFirstAttribute())
                        {
                            do
                            {
                                writer.WriteAttributeString(xmlr.Name, xmlr.Value);
                            } while (xmlr.MoveToNextAttribute());
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                GetLogger("DebugLog")?.Error("Exception serializing string attributes. ", e);
            }
        }

        /// <summary>
        /// Carries an XML element as raw text: ReadXml captures the whole element, and WriteXml
        /// replays its attributes and inner markup inside the element the serializer has opened, so
        /// the content is written back without being mapped to types.
        /// </summary>
        public class SerializingXmlItemHelper : IXmlSerializable
        {
            public string InnerContent = String.Empty;
            protected List<string> _AcceptedTypes;
            protected string _MainElementName;

            public System.Xml.Schema.XmlSchema GetSchema()
            {
                return null;
            }

            public void ReadXml(XmlReader reader)
            {
                try
                {
                    // An empty element is stepped over with Read so the reader ends past it, as
                    // IXmlSerializable requires; InnerContent keeps its previous value.
                    if (reader.IsEmptyElement)
                    {
                        reader.Read();
                        return;
                    }

                    // ReadOuterXml returns the element including its own tags and moves the reader
                    // past its end.
                    InnerContent = reader.ReadOuterXml();
                }
                catch (System.Exception)
                {

                }
            }

            public void WriteXml(XmlWriter writer)
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(InnerContent))
                    {
                        // The text up to the first '>' is taken as the start tag and the text from
                        // the last '<' as the end tag. Example: <Item a='1'><X/></Item> gives
                        // firstNode 12 and lastNode at </Item>, so attribute a=1 is copied and
                        // <X/> is written raw.
                        int lastNode = InnerContent.LastIndexOfAny("<".ToCharArray());
                        int firstNode = InnerContent.IndexOf('>');
                        firstNode++;

                        // A self-closing element such as <Item a='1'/> has its last '<' before its
                        // first '>', so nothing is written, not even its attributes.
                        if (lastNode > firstNode)
                        {
                            string outerXMLHeaders = InnerContent.Substring(0, firstNode) + InnerContent.Substring(lastNode);

                            AddItemAttributes(writer, outerXMLHeaders);

                            string originalXMLString = InnerContent.Substring(firstNode, lastNode - firstNode);
                            // WriteRaw emits the inner markup exactly as stored, without escaping
                            // or validation.
                            writer.WriteRaw(originalXMLString);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    GetLogger("DebugLog")?.Error("Exception serializing string. ", e);
                }
            }
        }

        /// <summary>
        /// Deserializes XML bytes into T with the SerializerBuilder serializer for T, read through
        /// a StreamReader that detects a byte-order mark and otherwise assumes UTF-8. For null or
        /// empty input and for any failure, outObject stays null; failures are logged to the given
        /// log or to DebugLog.
        /// </summary>
        public static T GetClass<T>(byte[] serializedXmlObject, ILog log = null)
        {
            object outObject = null;

            MemoryStream inStream = null;

            StreamReader reader = null;

            if (serializedXmlObject != null && serializedXmlObject.Length > 0)
            {
                try
                {
                    inStream = new MemoryStream(serializedXmlObject);

                    XmlSerializer serializer = SerializerBuilder.GetSerializer(typeof(T), typeof(T).Name);

                    reader = new StreamReader(inStream);

                    outObject = (T)serializer.Deserialize(reader);
                }
                catch (System.Exception e)
                {
                    if (log == null)
                    {
                        log = GetLogger("DebugLog");
                    }

                    if (log != null)
                    {
                        log.Error("Exception while attempting get class from bytes", e);
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }

                    if (inStream != null)
                    {
                        inStream.Flush();
                        inStream.Close();
                    }
                }
            }

            return (T)outObject;
        }

        #endregion
        #region Get Assemblies
        /// <summary>
        /// Finds the application's entry assembly from the current call stack, looks it up by name
        /// among the loaded assemblies and caches it; later calls return the cache.
        /// </summary>
        public static Assembly GetAssembly()
        {
            if (_MainAppAssembly == null)
            {
                var stackTrace = new System.Diagnostics.StackTrace();
                var methods = (from t in stackTrace.GetFrames() select t.GetMethod()).ToArray();

                MethodBase entry = null;
                int lastIndex = 0;

                // Frames run from innermost to outermost and entry is overwritten on each match,
                // so the outermost void OnCreate wins; the first static
                // RuntimeMethodHandle.InvokeMethod frame is kept as a fallback position.
                for (var i = 0; i < methods.Length; i++)
                {
                    var mi = methods[i] as MethodInfo;
                    if (mi == null) continue;

                    if (mi.Name == "OnCreate" && mi.ReturnType == typeof(void))
                    {
                        entry = mi;
                    }
                    else if ((lastIndex == 0) && (mi.Name == "InvokeMethod") && mi.IsStatic && (mi.DeclaringType == typeof(RuntimeMethodHandle)))
                    {
                        lastIndex = i;
                    }
                }

                // Without an OnCreate frame, the frame just inside that reflection call is used,
                // or the outermost frame when there is none.
                if (entry == null)
                    entry = lastIndex != 0 ? methods[lastIndex - 1] : methods.Last();

                string entryAssembly = entry.Module.Assembly.GetName().Name;

                if (String.Equals(entryAssembly, "mscorlib"))
                {
                    //a Xamarin Assembly mscorlib, we are going to need to search through the assemblies for the UI
                    entryAssembly = "RENRORIXAndroid";
                }

                //Get the Main Application Assembly (To be used for various locations such as screenshots and log files)
                Assembly[] allskinAssemblies = new Assembly[] { };
                allskinAssemblies = Thread.GetDomain().GetAssemblies();

                // Names are compared ignoring case; if no loaded assembly matches, null is
                // returned and the search repeats on the next call.
                foreach (var ass in allskinAssemblies)
                {
                    var name = ass.GetName().Name;
                    if (!string.IsNullOrEmpty(name) &&
                        name.Equals(entryAssembly, StringComparison.CurrentCultureIgnoreCase))
                    {
                        _MainAppAssembly = ass;

                        break;
                    }
                }
            }

            return _MainAppAssembly;
        }

        /// <summary>
        /// Returns the loaded assemblies that IsZalvatroAssembly accepts, in the order the domain
        /// lists them.
        /// </summary>
        public static Assembly[] GetAllZalvatroAssemblies()
        {
            Assembly[] allskinAssemblies = Thread.GetDomain().GetAssemblies();

            List<Assembly> ZalvatroAssemblies = new List<Assembly>();

            foreach (var ass in allskinAssemblies)
            {
                if (IsZalvatroAssembly(ass))
                {
                    ZalvatroAssemblies.Add(ass);
                }
            }

            return ZalvatroAssemblies.ToArray();
        } //end GetAllZalvatroAssemblies()

        /// <summary>
        /// Accepts an assembly when one custom attribute has string constructor arguments equal to
        /// both "OriginalSource" and "ZALVATRO", ignoring case. Both values reset for each
        /// attribute, so the two strings must come from the same attribute.
        /// </summary>
        private static bool IsZalvatroAssembly(Assembly file)
        {
            foreach (var attributeData in file.GetCustomAttributesData())
            {
                string source = string.Empty;
                string tradeName = string.Empty;

                foreach (CustomAttributeTypedArgument attr in attributeData.ConstructorArguments)
                {
                    if (attr.ArgumentType == typeof(string))
                    {
                        if (String.Equals("OriginalSource", attr.Value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            source = attr.Value.ToString();
                        }

                        if (String.Equals("ZALVATRO", attr.Value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            tradeName = attr.Value.ToString();
                        }
                    }

                    if (!string.IsNullOrEmpty(source) &&
                        !string.IsNullOrEmpty(tradeName))
                    {
                        return true;
                    }
                }

            }

            return false;
        }

        #endregion

        #region Font Size Management

        /// <summary>
        /// Maps a font file name to a compiled .xnb asset name, using a _Small variant below a
        /// height of 40. Examples: (30, "Arial.ttf") gives "Arial_Small.xnb" and (48, "Arial.ttf")
        /// gives "Arial.xnb". A null or empty name is returned unchanged, as is a name that is only
        /// an extension, such as ".ttf".
        /// </summary>
        public static string GetSystemFontNameCloseToSize(int fontHeight, string fontname)
        {
            string finalfontAssetName = fontname;
            string assetCheck = finalfontAssetName;

            if (!String.IsNullOrEmpty(fontname))
            {
                string extension = Path.GetExtension(fontname);
                if (!String.IsNullOrEmpty(extension))
                {
                    assetCheck = assetCheck.Substring(0, assetCheck.Length - extension.Length);
                }

                if (!String.IsNullOrEmpty(assetCheck))
                {
                    if (fontHeight < 40)
                    {
                        assetCheck = string.Format("{0}_Small", assetCheck);
                    }

                    assetCheck = string.Format("{0}.xnb", assetCheck);

                    finalfontAssetName = assetCheck;
                }
            }

            return finalfontAssetName;
        }
        #endregion

        #region FileIO

        /// <summary>
        /// Copies srcPath to destPath with one FileChannel transfer after deleting any existing
        /// destination. A short transfer is logged as a warning, not retried, and the method
        /// returns normally; open and transfer errors are not caught here.
        /// </summary>
        public static void CopyFile(string srcPath, string destPath)
        {
            if (File.Exists(destPath))
            {
                File.Delete(destPath);
            }

            FileChannel srcChannel = null;
            FileChannel dstChannel = null;

            try
            {
                srcChannel = new Java.IO.FileInputStream(srcPath).Channel;
                dstChannel = new Java.IO.FileOutputStream(destPath).Channel;
                long size = srcChannel.Size();
                long transferred = dstChannel.TransferFrom(srcChannel, 0, size);

                if (transferred != size)
                {
                    ILog log = GetLogger("DebugLog");
                    if (log != null)
                    {
                        log.Warn(string.Format("Did not transfer downloaded file {0} correctly. Transferred {1} of {2} total bytes", srcPath, transferred, size));
                    }
                }
            }
            finally
            {
                srcChannel.Close();
                dstChannel.Close();
            }
        }
        #endregion

        #region IP Address Utilities

        public static bool IsIPv4(string ipAddress)
        {
            return Regex.IsMatch(ipAddress, @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
        }
        #endregion
        
        #region Waithandle Utilities
        /// <summary>
        /// Waits like WaitHandle.WaitAny but does not throw: a disposed handle yields 0, and arrays
        /// of 64 or more handles, beyond WaitAny's handle limit, are polled instead.
        /// </summary>
        public static int WaitHandle_WaitAny(System.Threading.WaitHandle[] waitHandles, int millisecondsTimeout)
        {
            int retVal = -1;

            try
            {
                #region Normal Waithandle Array (<64)
                if (waitHandles.Length < 64)
                {
                    try
                    {
                        retVal = System.Threading.WaitHandle.WaitAny(waitHandles, millisecondsTimeout);
                    }
                    catch (ObjectDisposedException)
                    {
                        retVal = 0;
                    }
                    catch (System.Exception)
                    {
                    }
                }
                #endregion

                #region RetVal is -1 special cases
                // A result of -1 (WaitAny skipped, or failed with something other than
                // ObjectDisposedException) or int.MaxValue switches to checking each handle once
                // with a zero timeout; this path does not wait for millisecondsTimeout. The first
                // signaled index is returned, otherwise 258.
                if (retVal == -1 || retVal == int.MaxValue)
                {
                    //Check for a disposed event
                    for (int count = 0; count < waitHandles.Length; count++)
                    {
                        // WaitOne(0) consumes the signal of an auto-reset event, as a successful
                        // WaitAny would; a disposed handle throws here and the outer catch reports
                        // 0.
                        if (waitHandles[count].WaitOne(0))
                        {
                            return count;
                        }
                    }

                    retVal = 258;
                }
                #endregion

            }
            catch (ObjectDisposedException)
            {
                retVal = 0;
            }
            catch (System.Exception)
            {
            }

            return retVal;
        }
        #endregion

        /// <summary>
        /// Multiplies by 1024 raised to the unit's ordinal: 3 with KB gives 3072, and 2 with MB
        /// gives 2097152. The result is a double, so very large values lose precision.
        /// </summary>
        public static double ToSize(this long Value, SizeUnits unit)
        {
            double mod = System.Math.Pow(1024, (int)unit);
            return Value * mod;
        }

        /// <summary>
        /// The ordinals 0 to 8 are the exponent of 1024 in ToSize, so reordering the members
        /// changes its results.
        /// </summary>
        public enum SizeUnits
        {
            Bytes, KB, MB, GB, TB, PB, EB, ZB, YB
        }

        /// <summary>
        /// Sums the lengths of files directly inside path; subfolders are not included. An error is
        /// logged when a log is given, and the total summed so far is returned, which is 0 when
        /// listing fails.
        /// </summary>
        public static long GetDirectorySize(string path, ILog log = null)
        {
            long size = 0;
            DirectoryInfo dir = new DirectoryInfo(path);
            try
            {
                foreach (var file in dir.GetFiles())
                {
                    size += file.Length;
                }
            }
            catch (System.Exception e)
            {
                if (log != null)
                {
                    log.Error("Error trying to check log directory size.", e);
                }
            }

            return size;
        }

        public static string[] SplitStringWithSizeUnits(this string value)
        {
            // Regex.Split keeps captured groups, so "512MB" splits into empty, "512", "MB" and
            // empty, and the filter leaves ["512", "MB"]. "1.5GB" gives ["1", ".", "5GB"], and
            // text without leading digits comes back as a single element.
            var extractedValues = from val in new Regex(@"(^[\d]+)([\D]+)", RegexOptions.IgnorePatternWhitespace).Split(value)
                                  where val != string.Empty
                                  select val;

            return extractedValues.ToArray();
        }

        /// <summary>
        /// Looks for the main expansion file under &lt;external
        /// storage&gt;/Android/obb/&lt;package&gt;, e.g. version 3 of package my.pkg gives
        /// main.3.my.pkg.obb, then tries the same name with .zip appended. Returns an empty string
        /// when mainVersion is 0 or less, when neither file exists, or when a lookup throws.
        /// </summary>
        public static string GetLatestExpansionFile(Context context, int mainVersion)
        {
            string mainFileName = string.Empty;
            try
            {
                String packageName = context.PackageName;
                String expPath = Environment.ExternalStorageDirectory.Path + "/Android/obb/" + packageName;

                if (mainVersion > 0)
                {
                    String strMainPath = expPath + Path.DirectorySeparatorChar + "main." + mainVersion + "." + packageName + ".obb";
                    if (System.IO.File.Exists(strMainPath))
                    {
                        mainFileName = strMainPath;
                    }
                    else
                    {
                        strMainPath = strMainPath + ".zip";
                        if (System.IO.File.Exists(strMainPath))
                        {
                            mainFileName = strMainPath;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                
            }

            return mainFileName;
        }

        /// <summary>
        /// Extracts each entry of sourceZip below copyToFolder, overwriting existing files. Returns
        /// true once every entry has been visited, even if single files failed to extract, and
        /// false when the archive cannot be opened or the path setup throws.
        /// </summary>
        public static bool UnpackZip(string sourceZip, string copyToFolder)
        {
            bool success = false;
            try
            {
                // baseFolder becomes a full path ending with a separator, so the containment test
                // compares whole folder names; an empty target means the current directory.
                string baseFolder = System.IO.Path.GetFullPath(string.IsNullOrEmpty(copyToFolder) ? "." : copyToFolder);
                if (!baseFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    baseFolder = baseFolder + System.IO.Path.DirectorySeparatorChar;
                }

                using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(@sourceZip))
                {
                    foreach (System.IO.Compression.ZipArchiveEntry entry in archive.Entries)
                    {
                        string fullFilePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(copyToFolder, entry.FullName));

                        // Entries whose resolved path leaves baseFolder, such as ../outside.txt,
                        // are skipped.
                        if (!IsPathInsideFolder(fullFilePath, baseFolder))
                        {
                            continue;
                        }

                        // An entry with an empty Name, such as folder/, is a directory entry; it
                        // is created instead of extracted.
                        if (string.IsNullOrEmpty(entry.Name))
                        {

                            System.IO.Directory.CreateDirectory(fullFilePath);
                        }
                        else
                        {
                            try
                            {
                                entry.ExtractToFile(@fullFilePath, true);
                            }
                            catch (System.Exception)
                            {
                                
                            }
                        }
                    }

                    success = true;
                }
            }
            catch (System.Exception)
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Ordinal, case-sensitive prefix test against a base ending in a separator, so
        /// /data/app2/x is not inside /data/app/. The equality branch accepts the base folder
        /// itself written without its trailing separator.
        /// </summary>
        private static bool IsPathInsideFolder(string fullPath, string baseFolder)
        {
            return fullPath.StartsWith(baseFolder, StringComparison.Ordinal)
                || string.Equals(fullPath, baseFolder.TrimEnd(System.IO.Path.DirectorySeparatorChar), StringComparison.Ordinal);
        }

        #region Color Methods

        /// <summary>
        /// Parses colour names and #-hex forms through ColorConverter; null, empty or unparseable
        /// input, and any exception, leave Transparent and return false.
        /// </summary>
        public static bool TryParseColor(string colorString, out System.Drawing.Color systemDrawingColor)
        {
            systemDrawingColor = System.Drawing.Color.Transparent;
            bool success = false;

            if (String.IsNullOrEmpty(colorString))
                return success;

            // Attempt to parse our color for input validation.
            try
            {
                // MSDN Notes: 
                // This conversion fails silently with improperly formatted strings. If text is "The quick brown fox." then the result is {Color [A=0, R=255, G=255, B=255]}.
                System.ComponentModel.TypeConverter converter = new ColorConverter();
                var convertedObject = converter.ConvertFromString(colorString);
                if (convertedObject != null)
                {
                    systemDrawingColor = (System.Drawing.Color)convertedObject;
                    success = true;
                }
            }
            catch { }

            return success;
        }

        /// <summary>
        /// Parses with the System.Drawing overload and converts the result, so both overloads
        /// accept the same strings; on failure xnaColor stays Transparent.
        /// </summary>
        public static bool TryParseColor(string colorString, out Microsoft.Xna.Framework.Color xnaColor)
        {
            xnaColor = Microsoft.Xna.Framework.Color.Transparent;
            bool success = false;

            if (String.IsNullOrEmpty(colorString))
                return success;


            System.Drawing.Color systemDrawingColor;
            if (TryParseColor(colorString, out systemDrawingColor))
            {
                xnaColor = ToXnaColor(systemDrawingColor);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Converts a System.Drawing.Color to a Microsoft.Xna.Framework.Color.
        /// </summary>
        /// <param name="systemDrawingColor">Color to convert.</param>
        /// <returns></returns>
        public static Microsoft.Xna.Framework.Color ToXnaColor(System.Drawing.Color systemDrawingColor)
        {
            // Channel bytes are copied unchanged; the XNA constructor takes red, green and blue,
            // with alpha last.
            return new Microsoft.Xna.Framework.Color(systemDrawingColor.R, systemDrawingColor.G, systemDrawingColor.B, systemDrawingColor.A);
        }

        #endregion


        #region Conversion Utilities

        /// <summary>
        /// Converts a string of HexCharacters (i.e. '0F0F45FF') to a byte array of those values.
        /// </summary>
        /// <param name="hexString">String of Hex Characters</param>
        /// <param name="log">Optional logger</param>
        /// <returns></returns>
        public static byte[] ConvertHexStringToByteArray(string hexString, ILogger log = null)
        {
            // Two characters form one byte, so an odd length drops the last character: "0F0F45FF"
            // gives 0F 0F 45 FF and "ABC" gives AB. At the first pair that is not hex, the method
            // instead returns the string's UTF-16 code units as raw bytes, two per character, e.g.
            // "ZZ" gives four bytes.
            byte[] returnBytes = new byte[hexString.Length/2];
            try
            {
                for (int i = 0; i < returnBytes.Length; i++)
                {
                    if(!byte.TryParse(hexString.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out returnBytes[i]))
                    {
                        byte[] bytes = new byte[hexString.Length * sizeof(char)];
                        Buffer.BlockCopy(hexString.ToCharArray(), 0, bytes, 0, bytes.Length);
                        return bytes;
                    }
                }
            }
            catch (System.Exception e)
            {
                if (log != null)
                {
                    log.Error(string.Format("Exception thrown while trying to convert hex string to byte array. Source String: {0}", hexString), e);
                }
            }
            return returnBytes;
        }
        #endregion

        /// <summary>
        /// Gets an ILog to be used at runtime. Returns a wrapper for the underlying logger. If no logger with passed name exists,
        /// will return logger with the Runtime method's declaring type name
        /// </summary>
        public static ILog GetLogger(string loggerName = "DebugLog")
        {
            // Returns a new EasyLogWrapper on each call; when no logger with the given name is
            // found, the logger for this class's declaring type is wrapped instead.
            ILogger innerLogger = Log4NetService.Instance.GetLogger(loggerName);

            if (innerLogger == null)
            {
                innerLogger = Log4NetService.Instance.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            }
            
            return new EasyLogWrapper(innerLogger);
        }

        /// <summary>
        /// Given string[] to represent runtime args, find value after a supplied variable name (formatted like '-varname=value'). 
        /// Optionally returns a default value if not found. Example: GetVariableFromArgsWithName('-path', str[] args, "c:\")
        /// </summary>
        /// <param name="varName">name of variable to parse out. OK to include '=' at the end (i.e. -path= or /path= or path), or not(i.e. -path, -path = all produce the same result)</param>
        /// <param name="args">Array of command-line arguments provided at runtime</param>
        /// <param name="defaultIfNotFound">Optional, default string to return if no variable with input name is found.</param>
        /// <returns></returns>
        public static string GetVariableFromArgsWithName(string varName, string[] args, string defaultIfNotFound = null)
        {
            string retVal = null;
            // Null or empty args, or an empty varName, return null rather than defaultIfNotFound.
            if (args != null && args.Any() && !String.IsNullOrEmpty(varName))
            {
                try
                {
                    // The name is trimmed and given a trailing '=', so "-path", "-path=" and "
                    // -path " all search for "-path=".
                    varName = varName.Trim();
                    if (!varName.EndsWith("="))
                    {
                        varName = string.Format("{0}=", varName);
                    }

                    // The first argument starting with that prefix wins, ignoring case. Example:
                    // "-PATH=c:\x" yields c:\x, while "-path=" yields an empty string rather than
                    // the default.
                    retVal = args.FirstOrDefault(a => a.StartsWith(varName, StringComparison.InvariantCultureIgnoreCase));

                    if (!String.IsNullOrEmpty(retVal) && retVal.IndexOf('=') >= 0)
                    {
                        retVal = retVal.Substring(retVal.IndexOf('=') + 1);
                    }
                    else
                    {
                        retVal = defaultIfNotFound;
                    }
                }
                catch { }
            }
           
            return retVal;
        }

        /// <summary>
        /// Builds font_ followed by weight, style and stretch each with a trailing underscore, then
        /// the name with spaces turned into underscores; parts that are empty, Regular or Normal
        /// are left out. Example: ("Open Sans", "Bold", "Italic", "Normal") gives
        /// font_Bold_Italic_Open_Sans. An empty fontname gives an empty string.
        /// </summary>
        public static string GetUniqueIdentifierForFont(string fontname, string weight, string style, string stretch)
        {
            string identifier = string.Empty;

            if (!String.IsNullOrEmpty(fontname))
            {
                fontname = fontname.Replace(' ', '_');

                if (!String.IsNullOrEmpty(weight) && !weight.Equals("Regular", StringComparison.InvariantCultureIgnoreCase) && !weight.Equals("Normal", StringComparison.InvariantCultureIgnoreCase))
                {
                    weight = weight + "_";
                }
                else
                {
                    weight = string.Empty;
                }

                if (!String.IsNullOrEmpty(style) && !style.Equals("Regular", StringComparison.InvariantCultureIgnoreCase) && !style.Equals("Normal", StringComparison.InvariantCultureIgnoreCase))
                {
                    style = style + "_";
                }
                else
                {
                    style = string.Empty;
                }

                if (!String.IsNullOrEmpty(stretch) && !stretch.Equals("Regular", StringComparison.InvariantCultureIgnoreCase) && !stretch.Equals("Normal", StringComparison.InvariantCultureIgnoreCase))
                {
                    stretch = stretch + "_";
                }
                else
                {
                    stretch = string.Empty;
                }

                identifier = string.Format("font_{0}{1}{2}{3}", weight, style, stretch, fontname);
            }

            return identifier;
        }

        public static bool CanThreadStateBeAborted(System.Threading.ThreadState threadState)
        {
            // The whole flags value is compared, so only exactly Running, Background or
            // WaitSleepJoin returns true; a combined state such as Background with WaitSleepJoin
            // returns false.
            switch (threadState)
            {
                case System.Threading.ThreadState.Running:
                case System.Threading.ThreadState.Background:
                    return true;
            }

            return threadState == System.Threading.ThreadState.WaitSleepJoin;
        }

        /// <summary>
        /// Parses a string into the corresponding animation enumerations as well as parses out the duration.
        /// If unable to parse, it corrects with the defaults of 0 for duration and None for easing.
        /// </summary>
        public static void ParseZoomDurationAndEasing(string duration, string easing, out int parsedDuration, out AnimationTypes parsedEasing)
        {
            parsedDuration = 0;
            parsedEasing = AnimationTypes.None;

            if (!String.IsNullOrEmpty(duration))
            {
                // Non-numeric or out-of-range duration text leaves 0.
                if (!Int32.TryParse(duration, out parsedDuration))
                {                   
                    parsedDuration = 0;
                }
            }

            if (!String.IsNullOrEmpty(easing))
            {
                // The text is upper-cased before a case-sensitive parse, so by name it can match
                // only members spelled entirely in capitals; a numeric string such as "2" also
                // parses.
                if (!Enum.TryParse<AnimationTypes>(easing.ToUpper(), out parsedEasing))
                {                   
                    parsedEasing = AnimationTypes.None;
                }
            }
        }

        /// <summary>
        /// Reads the whole file into a byte array. A missing or unreadable file, or one longer than
        /// Int32.MaxValue bytes (where Convert.ToInt32 throws), yields null and a debug log entry.
        /// </summary>
        public static byte[] FileToBytes(string fileName)
        {
            byte[] returnBytes = null;
            try
            {
                FileStream f = new FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                try
                {
                    BinaryReader b = new BinaryReader(f);
                    returnBytes = b.ReadBytes(Convert.ToInt32(f.Length));
                }
                finally
                {
                    f.Close();
                }
            }
            catch (System.Exception e)
            {
                GetLogger("DebugLog")?.Debug(e);
            }
            return returnBytes;
        }
    }
}
