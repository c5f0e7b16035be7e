// Stands in for SYNETOR.CBT.Core.DomainModel.Entity TestSession, TestPaper and LoginSession (exam domain model).
using System;
using System.Collections.Generic;
using SYNETOR.QB.DomainModel;
using SYNETOR.QB.DomainModel.PaperBind;

namespace SYNETOR.CBT.Core.DomainModel.Entity
{
    /// <summary>
    /// 考试会话；时间单位为秒
    /// </summary>
    [Serializable]
    public class TestSession
    {
        public string LoginToken { get; set; }
        public string CandidateTestCode { get; set; }
        public string SubjectCode { get; set; }
        public string TestPaperSid { get; set; }
        public DateTime? TestBeginTime { get; set; }
        public TestSessionStatusEnum Status { get; set; }
        public int UsedTimeLength { get; set; }
        public int AddedTimeLength { get; set; }
        public TestPaper TestPaper { get; set; }
        public LoginSession LoginSession { get; set; }

        /// <summary>
        /// 剩余秒数：总时长加延时减已用时
        /// </summary>
        public int GetRemainTime(int totalSeconds)
        {
            return totalSeconds + AddedTimeLength - UsedTimeLength;
        }
    }

    /// <summary>
    /// 考生的试卷
    /// </summary>
    [Serializable]
    public class TestPaper
    {
        public string Sid { get; set; }
        public SYNETOR.QB.DomainModel.Entity.Paper Paper { get; set; }

        /// <summary>
        /// 试卷对象（即Paper）
        /// </summary>
        public SYNETOR.QB.DomainModel.Entity.Paper PaperObj { get { return Paper; } }

        public BindResult BindResult { get; set; }
        public PaperAdaptiveData AdaptiveResult { get; set; }

        /// <summary>
        /// 更换试卷时原试卷的Sid
        /// </summary>
        public string ReferTestPaper { get; set; }

        public string Memo { get; set; }
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 已保存的作答
        /// </summary>
        public List<Reply> Replys { get; set; }
    }

    /// <summary>
    /// 登录会话；Sid即登录令牌
    /// </summary>
    [Serializable]
    public class LoginSession
    {
        public string Sid { get; set; }
        public string AccountCode { get; set; }
        public string ClientIp { get; set; }
        public string ClientMac { get; set; }
        public string ClientName { get; set; }
        public string ServerIp { get; set; }
        public string ServerName { get; set; }
        public string RsyncServer { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
