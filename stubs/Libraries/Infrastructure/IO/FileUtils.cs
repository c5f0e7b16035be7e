// Stands in for SYNETOR.Infrastructure.IO.FileUtils (folder helpers of the infrastructure library).
using System.IO;

namespace SYNETOR.Infrastructure.IO
{
    /// <summary>
    /// 文件夹工具
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// 文件夹不存在时创建
        /// </summary>
        public static void EnsureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// 清空文件夹（保留文件夹本身），不存在时什么也不做
        /// </summary>
        public static void EnsureDirectoryEmpty(string path)
        {
            EnsureDirectoryEmpty(path, false);
        }

        /// <summary>
        /// 清空文件夹；createIfMissing为true时文件夹不存在则创建。隐藏、系统、只读项一并删除
        /// </summary>
        public static void EnsureDirectoryEmpty(string path, bool createIfMissing)
        {
            if (Directory.Exists(path))
                Clear(new DirectoryInfo(path));
            else if (createIfMissing)
                Directory.CreateDirectory(path);
        }

        private static void Clear(DirectoryInfo dir)
        {
            if ((dir.Attributes & FileAttributes.ReadOnly) != 0)
                dir.Attributes &= ~FileAttributes.ReadOnly;
            foreach (var info in dir.GetFileSystemInfos())
            {
                var attributes = info.Attributes;
                var sub = info as DirectoryInfo;
                if (sub != null && (attributes & FileAttributes.ReparsePoint) == 0)
                {
                    Clear(sub);
                    sub.Delete();
                }
                else
                {
                    if ((attributes & (FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System)) != 0)
                        info.Attributes = sub != null ? FileAttributes.Directory : FileAttributes.Normal;
                    info.Delete();
                }
            }
        }
    }
}
