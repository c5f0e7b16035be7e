namespace SYNETOR.CBT.Core.ClientBiz.TestTools
{
    /// <summary>
    /// 考试工具集
    /// </summary>
    public interface ITestToolCollection
    {
        /// <summary>
        /// 结束考试工具留下的进程
        /// </summary>
        void ClearProcesses();
    }
}
