// Stands in for SYNETOR.CBT.Core.DomainModel.Entity Reply, PageAction, TestLog and ReplySample (exam domain model).
using System;
using System.Collections.Generic;
using System.IO;
using SYNETOR.Infrastructure.IO.Compression;

namespace SYNETOR.CBT.Core.DomainModel.Entity
{
    /// <summary>
    /// 考生对一个交互的作答
    /// </summary>
    [Serializable]
    public class Reply
    {
        public string TestPaperSid { get; set; }
        public string CandidateTestCode { get; set; }
        public string SubjectCode { get; set; }
        public string ItemCode { get; set; }
        public int ItemSeq { get; set; }
        public int SubitemSeq { get; set; }
        public int InteractionSeq { get; set; }
        public int ItemViewSeq { get; set; }
        public int SubitemViewSeq { get; set; }
        public int InteractionViewSeq { get; set; }
        public string InteractionSid { get; set; }
        public string AdaptiveParam { get; set; }
        public string MarkStandard { get; set; }
        public string ReplySampleSid { get; set; }
        public string ReplyText { get; set; }
        public DateTime? ReplyTime { get; set; }
        public ReplyStatusEnum ReplyStatus { get; set; }
        public CheckStatusEnum CheckStatus { get; set; }
        public string CheckText { get; set; }
        public DateTime? CheckTime { get; set; }
        public decimal? ExpectScore { get; set; }
        public decimal? Score { get; set; }
        public string ScoreDetails { get; set; }
        public int MarkCode { get; set; }
    }

    /// <summary>
    /// 页面停留记录：Duration为累计秒数
    /// </summary>
    [Serializable]
    public class PageAction
    {
        public string TestPaperSid { get; set; }
        public int PageSeq { get; set; }
        public int Duration { get; set; }
    }

    /// <summary>
    /// 考试日志
    /// </summary>
    [Serializable]
    public class TestLog
    {
        public string TestCenter { get; set; }
        public string TestRoom { get; set; }
        public string TestOpen { get; set; }
        public string Actor { get; set; }
        public TestActionTypeEnum ActionType { get; set; }
        public string ActionData { get; set; }
        public string ActionInfo { get; set; }
    }

    /// <summary>
    /// 作答样例：Replys为评分标准各交互的答案，Attach为文件操作题的答案文件
    /// </summary>
    [Serializable]
    public class ReplySample
    {
        public string Sid { get; set; }
        public decimal? RefScore { get; set; }
        public List<string> Replys { get; set; }
        public ReplySampleAttach Attach { get; set; }
    }

    /// <summary>
    /// 作答样例附件：答案文件的zip包
    /// </summary>
    [Serializable]
    public class ReplySampleAttach
    {
        public byte[] Data { get; set; }

        /// <summary>
        /// 解压到文件夹；entryFilter为空时解压全部
        /// </summary>
        public void ExtractToPath(string dir, Func<string, bool> entryFilter)
        {
            using (var ms = new MemoryStream(Data ?? new byte[0], false))
            {
                if (ms.Length == 0)
                    SYNETOR.Infrastructure.IO.FileUtils.EnsureDirectoryExists(dir);
                else
                    WinzipCompressHandler.Instance.UnpackStreamArchive(ms, dir, entryFilter, null);
            }
        }
    }
}
