using System.IO;
using System.Linq;
using System.Text;
using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.DorsaLinRule;
using TALVEVEX.DorsaLin.DorsaLinRule.KsAnswer;
using TALVEVEX.DorsaLin.Log;

namespace TALVEVEX.DorsaLin.Programming.FindParse
{
    /// <summary>
    /// 程序文本获取考生作答的基类：开始标记、结束标记与序号。
    /// </summary>
    public abstract class AbstractProgTextFindParamBase : IFindParseParam
    {
        private ILogger log = LoggerClient.GetLogger("AbstractProgTextFindParamBase");

        /// <summary>
        /// 开始标记。
        /// </summary>
        public string BeginFlag { get; set; }

        /// <summary>
        /// 结束标记。
        /// </summary>
        public string EndFlag { get; set; }

        /// <summary>
        /// 第几个标记（从1开始）。
        /// </summary>
        public int SeqOfFind { get; set; }

        /// <summary>
        /// 获取考生作答。
        /// </summary>
        /// <param name="obj">考生文件(绝对路径名称)</param>
        /// <param name="scoringResourcePath">评分资源路径</param>
        public abstract IKsAnswer GetKsAnswer(object obj, string scoringResourcePath);

        /// <summary>
        /// 按学科格式化考生作答，默认不变。
        /// </summary>
        public virtual string FormatKsAnswerBySubject(string ksAnswerText)
        {
            return ksAnswerText;
        }

        /// <summary>
        /// 打印查找参数。
        /// </summary>
        public string GetFindParseParamToString()
        {
            // Example: begin 'A', end 'B', sequence 2 gives 开始标记'A' 结束标记'B' 序号'2'.
            return "开始标记'" + BeginFlag + "' 结束标记'" + EndFlag + "' 序号'" + SeqOfFind + "'";
        }

        /// <summary>
        /// 读取考生文件，各行以"\r\n"连接；encoding 为空时按默认编码。obj 不是路径时返回 null。
        /// </summary>
        protected string ReadProgFile(object obj, string encoding)
        {
            string file = obj as string;
            // Any non-string obj, null included, gives null; subclasses then return null as the
            // answer.
            if (file == null)
            {
                log.Fatal("传入的考生作答为空。程序返回");
                return null;
            }
            // A named encoding unknown to Encoding.GetEncoding throws; an empty name uses
            // ReadFileUtils' default read instead.
            var lines = string.IsNullOrEmpty(encoding) ? ReadFileUtils.ReadFileStringList(file)
                : File.ReadAllLines(file, Encoding.GetEncoding(encoding)).ToList();
            // Lines are rejoined with "\r\n" whatever the file used; through ReadAllLines,
            // "a\nb\n" becomes "a\r\nb".
            return string.Join("\r\n", lines);
        }
    }
}
