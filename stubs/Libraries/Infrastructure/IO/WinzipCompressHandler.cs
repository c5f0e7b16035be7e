// Stands in for SYNETOR.Infrastructure.IO.Compression.WinzipCompressHandler (zip archive handler), over System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace SYNETOR.Infrastructure.IO.Compression
{
    /// <summary>
    /// zip压缩包处理
    /// </summary>
    public class WinzipCompressHandler
    {
        private static readonly WinzipCompressHandler _instance = new WinzipCompressHandler();

        public static WinzipCompressHandler Instance { get { return _instance; } }

        /// <summary>
        /// 把流中的zip包解压到目标文件夹，同名文件覆盖。entryFilter为空时解压全部条目，progress报告每个解压的条目名
        /// </summary>
        public void UnpackStreamArchive(Stream archive, string targetDir, Func<string, bool> entryFilter, IProgress<string> progress)
        {
            FileUtils.EnsureDirectoryExists(targetDir);
            using (var zip = new ZipArchive(archive, ZipArchiveMode.Read, true))
            {
                foreach (var entry in zip.Entries)
                {
                    if (entryFilter != null && !entryFilter(entry.FullName))
                        continue;
                    string path = Path.Combine(targetDir, entry.FullName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar));
                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                    {
                        FileUtils.EnsureDirectoryExists(path);
                        continue;
                    }
                    FileUtils.EnsureDirectoryExists(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                    if (progress != null)
                        progress.Report(entry.FullName);
                }
            }
        }
    }
}
