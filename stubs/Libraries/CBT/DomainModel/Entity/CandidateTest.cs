// Stands in for SYNETOR.CBT.Core.DomainModel.Entity CandidateTest and Candidate (exam domain model).
using System;

namespace SYNETOR.CBT.Core.DomainModel.Entity
{
    /// <summary>
    /// 考生的一场考试
    /// </summary>
    [Serializable]
    public class CandidateTest
    {
        /// <summary>
        /// 准考证号
        /// </summary>
        public string Code { get; set; }
        public Candidate Candidate { get; set; }
        public int? Seat { get; set; }
        public string TestCenter { get; set; }
        public string TestRoom { get; set; }
        public string TestOpen { get; set; }
    }

    /// <summary>
    /// 考生；Photo为照片在服务器上的名称
    /// </summary>
    [Serializable]
    public class Candidate
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Photo { get; set; }
    }
}
