// Stands in for SYNETOR.CBT.Core.DomainService.SeatNumberService (seat number derived on this machine).
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace SYNETOR.CBT.Core.DomainService
{
    /// <summary>
    /// 本机座位号，取不到时为null
    /// </summary>
    public static class SeatNumberService
    {
        /// <summary>
        /// IPv4地址的最后一段，如192.168.1.23为"23"
        /// </summary>
        public static string GetSeatFromIP(string ipv4)
        {
            IPAddress address;
            if (ipv4 == null || !IPAddress.TryParse(ipv4, out address) || address.AddressFamily != AddressFamily.InterNetwork)
                return null;
            return address.GetAddressBytes()[3].ToString();
        }

        /// <summary>
        /// 计算机名即座位号
        /// </summary>
        public static string GetSeatFromComputerName(string host)
        {
            return string.IsNullOrEmpty(host) ? null : host;
        }

        /// <summary>
        /// 计算机名末尾的数字，如"ROOM1-023"为"23"
        /// </summary>
        public static string GetSeatFromComputerNameNumber(string host)
        {
            var match = Regex.Match(host ?? string.Empty, @"(\d+)$");
            return match.Success ? match.Groups[1].Value.TrimStart('0').PadLeft(1, '0') : null;
        }
    }
}
