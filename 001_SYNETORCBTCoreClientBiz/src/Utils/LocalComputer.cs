/*
 * Helpers about the local machine. GetComputerInfo packs host identity for login. The Verify
 * methods compare the machine with thresholds from appSettings and report failure by throwing,
 * with a user-facing message. ResetRecentFiles replaces the user's Recent folder with shortcuts to
 * the given files.
 */
using SYNETOR.CBT.Core.DomainModel;
using SYNETOR.Infrastructure.IO;
using SYNETOR.Infrastructure.OS;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;

namespace SYNETOR.CBT.Core.ClientBiz.Utils
{
    public static class LocalComputer
    {
        public static LoginComputerInfo GetComputerInfo(string serverIP, string rsyncServerIP)
        {
            return new LoginComputerInfo()
            {
                ClientIp = WinHost.GetIPv4(),
                ClientMac = WinHost.GetMAC(),
                ClientName = WinHost.GetHostName(),
                ClientType = DomainModel.Entity.ClientAppType.CLIENT_EXAM,
                ServerIp = serverIP,
                RsyncServer=rsyncServerIP
            };
        }

        /// <summary>
        /// 检测环境：屏幕分辨率
        /// </summary>
        public static void VerifyScreenBounds()
        {
            var bounds = WinScreen.GetScreenBounds();
            //屏幕分辨率最小标准
            var widthMin = System.Convert.ToInt32(ConfigurationManager.AppSettings["ScreenBoundWidthMin"]);
            // A missing key gives Convert.ToInt32(null), which is 0, so the check then always
            // passes.
            var heightMin = System.Convert.ToInt32(ConfigurationManager.AppSettings["ScreenBoundHeightMin"]);
            if (bounds.Width < widthMin || bounds.Height < heightMin)
            {
                var message = new StringBuilder();
                message.AppendLine(string.Format("屏幕分辨率未达到{0}*{1}", widthMin, heightMin));
                message.AppendLine(string.Format("当前屏幕分辨率为{0}*{1}", bounds.Width, bounds.Height));
                throw new System.Exception(message.ToString());
            }
        }

        /// <summary>
        /// 检测环境：
        /// 磁盘剩余空间
        /// </summary>
        /// <param name="diskChar">通常为系统盘（C）</param>
        public static void VerifyDiskDriveFreeSpace(string diskChar)
        {
            //磁盘剩余空间最小值
            var tFreeSpaceMin = System.Convert.ToInt64(ConfigurationManager.AppSettings["DiskDriveFreeSpaceMin"]);
            var freeSpace = new DriveInfo(diskChar).TotalFreeSpace;
            // Converts the byte threshold to GB with three decimals for the message only; the
            // comparison below stays in bytes. For example, 5368709120 becomes 5.
            var freeSpaceMinGb = Math.Round((float)tFreeSpaceMin / 1073741824f, 3);
            if (freeSpace < tFreeSpaceMin)
            {
                throw new System.Exception(string.Format("磁盘[{0}]剩余空间未达到{1}G", diskChar, freeSpaceMinGb));
            } 
        }

        /// <summary>
        /// 检测环境：
        /// 内存容量
        /// </summary>
        public static void VerifyMemoryDriveSize()
        {
            // Both values are divided by 1048576 and rounded to three decimals before comparing,
            // so differences below 0.0005 of that unit are ignored. Failure throws SystemException
            // rather than the plain Exception of the other checks, so callers can tell it apart by
            // type.
            var memoryDriveSzieMin = System.Convert.ToUInt64(ConfigurationManager.AppSettings["MemoryDriveSizeMin"]);
            var memoryDriveSzie = WinMemory.GetPhysicalMemorySizeWithOS();
            //内存最小值
            var mMemoryDriveSzieMin = Math.Round((float)memoryDriveSzieMin / 1048576, 3);
            //内存容量
            var mMemoryDriveSzie = Math.Round((float)memoryDriveSzie / 1048576, 3);

            if (mMemoryDriveSzie < mMemoryDriveSzieMin)
            {
                var message = new StringBuilder();
                message.AppendLine(string.Format("内存容量未达到{0}G,当前内存容量为{1}G", mMemoryDriveSzieMin, mMemoryDriveSzie));
                message.AppendLine("是否继续启动考试系统？");
                throw new System.SystemException(message.ToString());
            }
        }

        public static void ResetRecentFiles(List<string> files)
        {
            var recentDir = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
            if (recentDir.Length == 0) // Mono gives Recent no path: where Windows keeps it
                recentDir = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Recent")).FullName;
            // Deletes every file directly in the Recent folder before the new shortcuts are added;
            // subfolders are left alone.
            foreach (var recentFile in Directory.EnumerateFiles(recentDir))
                File.Delete(recentFile);

            foreach (var file in files)
            {
                // Splits on both slash kinds to get the bare name. Files with the same name in
                // different folders map to the same shortcut path.
                var fileName = file.Split('\\', '/').Last();
                // The WshShell COM object from IWshRuntimeLibrary creates the .lnk file, whose
                // target is the full input path.
                var shell = new IWshRuntimeLibrary.WshShell();
                var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Path.Combine(recentDir, string.Format("{0}.lnk", fileName)));
                shortcut.TargetPath = file;
                shortcut.Save();
            }
        }
    }  
}
