/*
 * Saves and restores file system attributes for a directory tree. Save writes one line per file
 * and folder, as "relative path:numeric attributes", each line optionally encrypted. Load reads
 * the lines back and reapplies the attributes to entries that still exist.
 */
using SYNETOR.Infrastructure.EncriptAndCompress;
using SYNETOR.Infrastructure.IO;
using System;
using System.IO;
using System.Text;

namespace SYNETOR.CBT.Core.ClientBiz.Utils
{
    public static class FileAttrProcessor
    {
        public static void Save(string rootDir, string saveFile, bool encryptFlag)
        {
            StringBuilder sb = new StringBuilder();
            DirectoryInfo dirInfo = new System.IO.DirectoryInfo(rootDir);
            foreach (FileSystemInfo info in dirInfo.EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
            {
                // For root C:\a\ and file C:\a\b\c.txt, the trimmed root "C:\a" has length 4, so
                // the substring starts at 5 and gives "b\c.txt". With ReadOnly (1) plus Archive
                // (32), the entry is "b\c.txt:33".
                var entry = string.Format("{0}:{1}", info.FullName.Substring(dirInfo.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1), ((int)info.Attributes).ToString());
                sb.AppendLine(encryptFlag ? SettingEncryptor.Encrypt(entry) : entry);
            }
            FileUtils.EnsureDirectoryExists(Path.GetDirectoryName(saveFile));
            File.WriteAllText(saveFile, sb.ToString());
        }

        public static void Load(string rootDir, string saveFile)
        {
            var decryptFlag = false;
            var content = File.ReadAllLines(saveFile);
            if (content.Length == 0)
                return;

            // Only the first line decides: a colon after position 0 means plain text. Otherwise
            // every line is decrypted.
            if (content[0].IndexOf(":") > 0)
                decryptFlag = false;
            else
                decryptFlag = true;

            foreach (var line in content)
            {
                var entry = decryptFlag ? SettingEncryptor.Decrypt(line) : line;
                // Splits at the first colon; entries whose path no longer exists as a file or a
                // folder are skipped.
                int separatorIndex = entry.IndexOf(":");
                string fileName = Path.Combine(rootDir, entry.Substring(0, separatorIndex));
                if (File.Exists(fileName) == false && Directory.Exists(fileName) == false)
                    continue;
                File.SetAttributes(fileName, (System.IO.FileAttributes)int.Parse(entry.Substring(separatorIndex + 1)));
            }
        }

    }
}
