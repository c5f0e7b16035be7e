// Stands in for SYNETOR.Infrastructure.OS WinHost, WinScreen and WinMemory (facts about this machine).
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;

namespace SYNETOR.Infrastructure.OS
{
    /// <summary>
    /// 本机网络信息：取第一个已启用、非回环且有IPv4地址的网卡
    /// </summary>
    public static class WinHost
    {
        private static NetworkInterface FirstAdapter()
        {
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.OperationalStatus == OperationalStatus.Up
                && x.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && x.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork));
        }

        /// <summary>
        /// 本机IPv4地址，没有时为null
        /// </summary>
        public static string GetIPv4()
        {
            var adapter = FirstAdapter();
            return adapter == null ? null : adapter.GetIPProperties().UnicastAddresses
                .First(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Address.ToString();
        }

        /// <summary>
        /// 该网卡的MAC地址，形如"00-1A-2B-3C-4D-5E"，没有时为null
        /// </summary>
        public static string GetMAC()
        {
            var adapter = FirstAdapter();
            return adapter == null ? null : string.Join("-", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// 计算机名
        /// </summary>
        public static string GetHostName()
        {
            return Environment.MachineName;
        }
    }

    /// <summary>
    /// 屏幕信息
    /// </summary>
    public static class WinScreen
    {
        /// <summary>
        /// 主屏幕分辨率
        /// </summary>
        public static Rectangle GetScreenBounds()
        {
            return Screen.PrimaryScreen.Bounds;
        }
    }

    /// <summary>
    /// 内存信息
    /// </summary>
    public static class WinMemory
    {
        /// <summary>
        /// 物理内存总量（含系统占用），单位KB，读自/proc/meminfo
        /// </summary>
        public static ulong GetPhysicalMemorySizeWithOS()
        {
            string line = File.ReadLines("/proc/meminfo").First(x => x.StartsWith("MemTotal:"));
            return ulong.Parse(line.Substring(9).Trim().Split(' ')[0]);
        }
    }
}
