namespace SYNETOR.CBT.Core.ClientBiz.Engine
{
    /// <summary>
    /// 考试会话的创建方式
    /// </summary>
    public enum TestSessionCreateMode
    {
        /// <summary>
        /// 新建会话
        /// </summary>
        New,
        /// <summary>
        /// 恢复会话
        /// </summary>
        Resume
    }
}
