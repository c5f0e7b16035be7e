namespace SYNETOR.CBT.Core.ClientBiz.TestingPaper
{
    /// <summary>
    /// 判卷反馈
    /// </summary>
    public class FeedBack
    {
        /// <summary>
        /// 得分
        /// </summary>
        public float Score { get; set; }

        /// <summary>
        /// 判卷说明
        /// </summary>
        public string MarkDescription { get; set; }

        /// <summary>
        /// 判卷返回码，0表示正常判卷
        /// </summary>
        public int MarkReturnCode { get; set; }
    }
}
