/*
 * Works out the client's working folders from the program's startup folder and appSettings, and
 * unpacks zip archives held in memory into a folder. The constructor sets every path property
 * first and then calls CreateDirectory, so once an instance exists the reply, page and resource
 * folders that are configured also exist on disk. UnpackFiles is separate: it prepares the target
 * folder and then extracts the archive into it.
 */
using SYNETOR.Infrastructure.IO.Compression;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace SYNETOR.CBT.Core.ClientBiz
{
    /// <summary>
    /// 客户端工作目录路径定义
    /// </summary>
    public class ClientPathDefine
    {
        /// <summary>
        /// 程序目录路径
        /// </summary>
        public string AppDirPath { get; private set; }

        /// <summary>
        /// 客户端Rsync路径
        /// </summary>
        public string FileClientRsyncPath { get; private set; }

        /// <summary>
        /// 回写路径
        /// </summary>
        public string ReplyPath { get; private set; }

        /// <summary>
        /// 页面存放路径
        /// </summary>
        public string PagePath { get; private set; }

        /// <summary>
        /// 题目资源文件路径
        /// </summary>
        public string ResourcePath { get; private set; }

        /// <summary>
        /// 题目帮助资源文件路径
        /// </summary>
        public string HelpFilesPath { get; private set; }

        /// <summary>
        /// 客户端自动化控制路径
        /// </summary>
        public string ClientControlFullName { get; private set; }

        public ClientPathDefine()
        {
            AppDirPath = Application.StartupPath;
            // Path.Combine returns the setting alone when it is a rooted path such as D:\rsync,
            // and otherwise joins it to the startup folder. A missing key gives null, and
            // Path.Combine throws on null.
            FileClientRsyncPath = Path.Combine(AppDirPath, ConfigurationManager.AppSettings["FileClientRsyncPath"]);
            // These three settings are used as written, not joined to AppDirPath, so a relative
            // value resolves against the process's current directory.
            ReplyPath = ConfigurationManager.AppSettings["ReplyPath"];
            PagePath = ConfigurationManager.AppSettings["PagePath"];
            ResourcePath = ConfigurationManager.AppSettings["ResourcePath"];
            HelpFilesPath = Path.Combine(AppDirPath, "Resources", "Help");
            ClientControlFullName = Path.Combine(AppDirPath, "ClientControlService", "SYNETOR.CBT.ClientControlService.exe");
            CreateDirectory();
        }

        internal void CreateDirectory()
        {
            // An empty or missing setting is skipped without error. Directory.CreateDirectory also
            // creates any missing parent folders.
            if (!string.IsNullOrEmpty(ReplyPath) && !Directory.Exists(ReplyPath))
            {
                Directory.CreateDirectory(ReplyPath);
            }
            if (!string.IsNullOrEmpty(PagePath) && !Directory.Exists(PagePath))
            {
                Directory.CreateDirectory(PagePath);
            }
            if (!string.IsNullOrEmpty(ResourcePath) && !Directory.Exists(ResourcePath))
            {
                Directory.CreateDirectory(ResourcePath);
            }
        }

        /// <summary>
        /// A missing target folder is created. An existing one goes through
        /// FileUtils.EnsureDirectoryEmpty before extraction.
        /// </summary>
        public void UnpackFiles(byte[] zip, string path)
        {
            //Ensure Clean
            if (Directory.Exists(path) == false)
                Directory.CreateDirectory(path);
            else
                SYNETOR.Infrastructure.IO.FileUtils.EnsureDirectoryEmpty(path);

            //Unpack
            using (var ms = new MemoryStream(zip, false))
            {
                // The MemoryStream is read-only over the caller's array, and the using block
                // disposes it once unpacking returns.
                WinzipCompressHandler.Instance.UnpackStreamArchive(ms, path, null, null);
            }
        }
    }
}
