using System.Xml.Serialization;

namespace TALVEVEX.DorsaLin.Programming.XmlParseOfProg
{
    /// <summary>
    /// 程序文本类型
    /// </summary>
    public enum ProgTextTypeEnum
    {
        /// <summary>
        /// 程序文本
        /// </summary>
        ProgText,
        /// <summary>
        /// 程序运行结果
        /// </summary>
        ProgOutput,
        /// <summary>
        /// 程序编译信息
        /// </summary>
        ProgCompile,
        /// <summary>
        /// 程序编译运行结果
        /// </summary>
        ProgCompileOutput
    }
}
