namespace SYNETOR.CBT.Core.ClientBiz.Exception
{
    /// <summary>
    /// 试卷页面加载超时或出错。
    /// </summary>
    public class LoadPageException : System.Exception
    {
        public LoadPageException(string message) : base(message)
        {
        }
    }
}
