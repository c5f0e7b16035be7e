using TALVEVEX.DorsaLin.DorsaLinRule.KsAnswer;
using TALVEVEX.DorsaLin.Programming.CommonParse;

namespace TALVEVEX.DorsaLin.Programming.FindParse
{
    /// <summary>
    /// 网页获取考生作答：按 FileEncoding 读取文件，取开始与结束标记之间的文本。
    /// </summary>
    public class ProgTextFindParamOfWeb : AbstractProgTextFindParamBase
    {
        /// <summary>
        /// 文件编码名称，空为默认编码。
        /// </summary>
        public string FileEncoding { get; set; }

        public override IKsAnswer GetKsAnswer(object obj, string scoringResourcePath)
        {
            // Null or empty FileEncoding falls back to the default read; other names must be known
            // to Encoding.GetEncoding.
            string content = ReadProgFile(obj, FileEncoding);
            if (content == null)
                return null;

            // SeqOfFind picks which begin and end pair is used, counting from 1.
            string ksAnswer = new ProgPublicParser().AnalyticalPrograming(content, BeginFlag, EndFlag, SeqOfFind);
            return new KsAnswerOfString { KsAnswerTxt = FormatKsAnswerBySubject(ksAnswer) };
        }
    }
}
