// Stand-in for the question bank's marking exception (SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData).
using System;

namespace SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData
{
    /// <summary>
    /// 评分参数不合法：param 为出错的参数名，msg 为说明。
    /// </summary>
    public class IllegalMarkParamException : Exception
    {
        public IllegalMarkParamException(string param, string msg) : base(param + ": " + msg)
        {
            Msg = msg;
        }

        /// <summary>说明（不含参数名）</summary>
        public string Msg { get; private set; }
    }
}
