// Stand-in for the question bank's file-operation marking contracts (SYNETOR.QB.FileOperationItem.Mark.Interface, .CommonData).
using System;

namespace SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData
{
    /// <summary>
    /// 文件操作题的类型
    /// </summary>
    public enum FileOperationType
    {
        Windows,
        Word,
        Excel,
        PowerPoint,
        Programming
    }

    /// <summary>
    /// 判卷前必须存在的文件或目录（FullName 相对考生作答目录）
    /// </summary>
    [Serializable]
    public class DetermineFileEntry
    {
        public enum EntryType
        {
            File,
            Directory
        }

        public string FullName { get; set; }
        public EntryType FileEntryType { get; set; }
    }
}

namespace SYNETOR.QB.FileOperationItem.Mark.Interface
{
    /// <summary>
    /// 释放素材包的选项。素材包（zip）里 CandidateReply/ 下是考生作答样例，SystemFile/ 下是系统文件，其余是素材。
    /// </summary>
    [Flags]
    public enum MaterialExtractOption
    {
        /// <summary>释放素材和考生作答样例</summary>
        None = 0,
        /// <summary>不释放考生作答样例</summary>
        RemoveCandidateReply = 1,
        /// <summary>同时释放系统文件</summary>
        AppendSystemFile = 2
    }
}
