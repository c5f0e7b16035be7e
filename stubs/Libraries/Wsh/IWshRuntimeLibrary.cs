// Stand-in for the Windows Script Host object model (COM IWshRuntimeLibrary): shortcuts written as Shell Link (.lnk) files.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>建立快捷方式对象（Save 后才写文件）</summary>
        public object CreateShortcut(string PathLink)
        {
            // Always a WshShortcut here; WSH returns a URL shortcut object when the path ends in
            // .url.
            return new WshShortcut(PathLink);
        }
    }

    /// <summary>快捷方式：按 Shell Link 格式（MS-SHLLINK）写 LinkInfo 里的本地路径</summary>
    public class WshShortcut : IWshShortcut
    {
        public WshShortcut(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; private set; }
        public string TargetPath { get; set; }

        public void Save()
        {
            var path = Encoding.Default.GetBytes((TargetPath ?? "") + "\0");
            const int infoHeader = 0x1C, volumeId = 0x11;
            using (var w = new BinaryWriter(File.Create(FullName)))
            {
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(0x02);                                  // HasLinkInfo
                w.Write(Directory.Exists(TargetPath) ? 0x10 : 0x20);
                w.Write(new byte[24]);                          // creation, access, write time
                w.Write(0); w.Write(0); w.Write(1);             // file size, icon index, SW_SHOWNORMAL
                w.Write(new byte[12]);                          // hot key, reserved
                w.Write(infoHeader + volumeId + path.Length + 1);
                w.Write(infoHeader);
                w.Write(1);                                     // VolumeIDAndLocalBasePath
                w.Write(infoHeader);
                w.Write(infoHeader + volumeId);
                w.Write(0);
                w.Write(infoHeader + volumeId + path.Length);
                w.Write(volumeId); w.Write(3); w.Write(0); w.Write(0x10); w.Write((byte)0);  // fixed drive, empty label
                w.Write(path);
                w.Write((byte)0);                               // common path suffix
                w.Write(0);                                     // terminal block
            }
        }
    }
}
