using System.IO;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using TALVEVEX.DorsaLin.DorsaLinRule.KsAnswer;
using TALVEVEX.DorsaLin.Programming.CommonParse;

namespace TALVEVEX.DorsaLin.Programming.FindParse
{
    /// <summary>
    /// VB获取考生作答。PropKey 为 ProgPublicParser 中VB检查方法的名称（不区分大小写），为空时取标记之间的代码。
    /// </summary>
    public class ProgTextFindParamOfVB : AbstractProgTextFindParamBase
    {
        /// <summary>参数标记</summary>
        public string ParaFlag { get; set; }
        /// <summary>参数标记下的行</summary>
        public int ParaRow { get; set; }
        /// <summary>第几个参数标记</summary>
        public int FlagSeq { get; set; }
        /// <summary>控件的Tag属性值</summary>
        public string Tag { get; set; }
        /// <summary>检查方法</summary>
        public string PropKey { get; set; }
        /// <summary>控件定义，如"Begin VB.TextBox Text1"</summary>
        public string CtrlName { get; set; }
        /// <summary>属性名</summary>
        public string AttrName { get; set; }
        /// <summary>要查找的文本</summary>
        public string FindText { get; set; }
        /// <summary>父控件定义</summary>
        public string ParentCtl { get; set; }
        /// <summary>标准文件（评分资源路径下）</summary>
        public string SysStdFile { get; set; }
        /// <summary>文件比较方式，"97"忽略大小写</summary>
        public string MatchType { get; set; }

        public override IKsAnswer GetKsAnswer(object obj, string scoringResourcePath)
        {
            // Always read with the default encoding; a non-path obj returns null before any check
            // runs.
            string content = ReadProgFile(obj, null);
            if (content == null)
                return null;

            var parser = new ProgPublicParser();
            string ksAnswer;
            // Null and empty PropKey both select the marker extraction; other keys match
            // regardless of case.
            switch ((PropKey ?? "").ToLower())
            {
                case "":
                    ksAnswer = parser.VBAnalyticalPrograming(content, BeginFlag, ParaFlag, FlagSeq, ParaRow, EndFlag, SeqOfFind);
                    break;
                case "isexistscontrol":
                    ksAnswer = parser.IsExistsControl(content, CtrlName);
                    break;
                case "ctldefcount":
                    ksAnswer = parser.CtlDefCount(content, CtrlName);
                    break;
                case "getctlattr":
                    ksAnswer = parser.GetCtlAttr(content, CtrlName, AttrName, Tag, ParentCtl);
                    break;
                case "isctl1includectl2":
                    // This check takes BeginFlag and EndFlag as its two arguments, unlike the
                    // positional variant below.
                    ksAnswer = parser.IsCtl1IncludeCtl2(content, BeginFlag, EndFlag);
                    break;
                case "isctl1includectl2ofposition":
                    ksAnswer = parser.IsCtl1IncludeCtl2Ofposition(content, ParentCtl, CtrlName);
                    break;
                case "findtext":
                    ksAnswer = parser.FindText(content, FindText, SeqOfFind);
                    break;
                case "getparentctl":
                    ksAnswer = parser.GetParentCtl(content, CtrlName);
                    break;
                case "filecompare":
                    // The standard file is read the same way as the candidate's, so both are
                    // joined with "\r\n" before comparing.
                    ksAnswer = parser.FileCompare(content, ReadProgFile(Path.Combine(scoringResourcePath, SysStdFile), null), MatchType);
                    break;
                default:
                    // An unknown key fails the whole scoring call rather than giving an empty
                    // answer.
                    throw new IllegalMarkParamException("PropKey", "不支持的VB检查'" + PropKey + "'");
            }
            // Every branch passes through the subject formatting, which this class leaves
            // unchanged.
            return new KsAnswerOfString { KsAnswerTxt = FormatKsAnswerBySubject(ksAnswer) };
        }
    }
}
