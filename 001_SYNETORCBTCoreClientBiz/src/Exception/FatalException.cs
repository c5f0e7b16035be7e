namespace SYNETOR.CBT.Core.ClientBiz.Exception
{
    /// <summary>
    /// 致命错误：全局异常处理捕获后提示并退出考试系统。
    /// </summary>
    public class FatalException : System.Exception
    {
        public FatalException(string message) : base(message)
        {
        }

        public FatalException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
