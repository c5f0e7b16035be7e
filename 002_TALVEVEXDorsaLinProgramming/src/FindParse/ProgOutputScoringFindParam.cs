/*
 * Scores a program's output file against a reference file kept under the scoring resource path.
 * CompareType chooses how: line-by-line text comparison, equal file length, or reading the
 * candidate file's text as the answer. For line comparison, CompareValueType picks exact, numeric
 * or space-free matching. The outcome goes into a KsAnswerOfString, either as "true"/"false" or as
 * the text read, together with a description for the log. ProgCompileOutputScoringOfJavaFindParam
 * builds one of these with its own SysStdFile and CompareType to score a program's captured
 * standard output.
 */
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.Log;
using TALVEVEX.DorsaLin.DorsaLinRule;
using TALVEVEX.DorsaLin.DorsaLinRule.KsAnswer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALVEVEX.DorsaLin.Programming.FindParse
{
    /// <summary>
    /// 输出结果比较匹配方式。
    /// </summary>
    public class ProgOutputScoringFindParam : IFindParseParam
    {
        #region 字段。

        /// <summary>
        /// 记录接口。
        /// </summary>
        private ILogger log = LoggerClient.GetLogger("ProgOutputScoringFindParam");

        #endregion

        #region Xml规则配置属性。

        /// <summary>
        /// 定义用于比较的考试的标准答案。
        /// </summary>
        public string SysStdFile { get; set; }

        /// <summary>
        /// 比较类型。
        /// </summary>
        public int CompareType { get; set; }

        /// <summary>
        /// 比较文件类型。
        /// </summary>
        public int CompareValueType { get; set; }

        /// <summary>
        /// 要查找的字符串。
        /// </summary>
        public string Find { get; set; }

        /// <summary>
        /// 要读取的行数。
        /// </summary>
        public int Row { get; set; }

        #endregion

        #region 实现接口的属性。

        /// <summary>
        /// 获取考生作答。
        /// </summary>
        /// <param name="obj">要评分的考生结果文件(绝对路径名称)</param>
        /// <param name="scoringResourcePath">评分资源路径</param>
        /// <returns>获取的考生作答</returns>
        public IKsAnswer GetKsAnswer(object obj, string scoringResourcePath)
        {
            // Anything other than a non-null string path gives null, not a "false" answer.
            if (obj == null || (obj as string) == null)
            {
                return null;
            }

            string objFile = obj.ToString();

            KsAnswerOfString ksAnw = new KsAnswerOfString();

            // A missing candidate file is scored as "false"; an empty reference file further down
            // makes every candidate pass.
            if (!System.IO.File.Exists(objFile))
            {
                ksAnw.KsAnswerDescription = "要评分的文件'" + objFile + "'不存在。";
                log.Debug(ksAnw.KsAnswerDescription);
                ksAnw.KsAnswerTxt = "false";
                return ksAnw;
            }

            if (CompareType == CommonUtils.ProgrammingScoreUtils.Compare_Type_Text)  //--- 比较文本输出
            {
                // SysStdFile is taken relative to scoringResourcePath, while the candidate path is
                // used as given.
                List<string> lstStdFile = ReadFileUtils.ReadFileStringList(System.IO.Path.Combine(scoringResourcePath, SysStdFile));
                List<string> lstKsFile = ReadFileUtils.ReadFileStringList(objFile);

                string strKsAnsw = string.Join("\r\n", lstKsFile.ToArray());
                ksAnw.KsAnswerDescription = "考生作答:'"+strKsAnsw+"'";
                log.Debug(ksAnw.KsAnswerDescription);

                if (lstStdFile == null || lstStdFile.Count == 0)
                {
                    ksAnw.KsAnswerTxt = "true";
                    return ksAnw;
                }

                // Counts are compared before lines are trimmed, so any extra line that
                // ReadFileStringList returns fails the answer, even a blank one.
                if (lstKsFile == null || lstKsFile.Count == 0 || lstKsFile.Count != lstStdFile.Count)
                {
                    ksAnw.KsAnswerTxt = "false";
                    return ksAnw;
                }

                int nLines = lstStdFile.Count;
                bool result = true;
                string strKsFileTemp = "";
                string strStdFileTemp = "";

                for (int i = 0; i < nLines; i++)
                {
                    strKsFileTemp = lstKsFile[i].Trim();
                    strStdFileTemp = lstStdFile[i].Trim();

                    // Lines blank on both sides are skipped; a blank line set against a non-blank
                    // one still goes through the comparison.
                    if (string.IsNullOrEmpty(strKsFileTemp) && string.IsNullOrEmpty(strStdFileTemp))
                    {
                        continue;
                    }

                    //1比较方式
                    if (CompareValueType == CommonUtils.ProgrammingScoreUtils.Compare_ValueType_Text)
                    {
                        if (!strKsFileTemp.Equals(strStdFileTemp))
                        {
                            result = false;
                        }
                    }
                    else if (CompareValueType == CommonUtils.ProgrammingScoreUtils.Compare_ValueType_Numeric)
                    {
                        if (!StringUtils.IsEqualOfNumberic(strKsFileTemp, strStdFileTemp))
                        {
                            result = false;
                        }
                    }
                    else if (CompareValueType == CommonUtils.ProgrammingScoreUtils.Compare_ValueType_TextNoSpace)
                    {
                        // Only space characters are removed; leading and trailing tabs are already
                        // gone through Trim. So "a = b" matches "a=b".
                        string strKsFileTempNoSpace = strKsFileTemp.Replace(" ", "");
                        string strStdFileTempNoSpace = strStdFileTemp.Replace(" ", "");

                        if (!strKsFileTempNoSpace.Equals(strStdFileTempNoSpace))
                        {
                            result = false;
                        }
                    }

                    // A CompareValueType other than the three constants leaves result true, so
                    // every line passes. The first mismatch stops the loop, and ErrInfo numbers
                    // lines from 1.
                    if (!result)
                    {
                        ksAnw.ErrInfo = "第" + (i + 1).ToString() + "行和标准作答不符！";
                        break;
                    }
                }

                ksAnw.KsAnswerTxt = result ? "true" : "false";

            }
            else if (CompareType == CommonUtils.ProgrammingScoreUtils.Compare_Type_FileSize)  //--- 比较文件大小
            {
                // Only the lengths reported by ReadFileUtils.GetFileStreamLen are compared, so
                // equal sizes with different content still give "true".
                long nStdFileLen = ReadFileUtils.GetFileStreamLen(System.IO.Path.Combine(scoringResourcePath, SysStdFile));
                long nKsFileLen = ReadFileUtils.GetFileStreamLen(objFile);

                ksAnw.KsAnswerDescription = "考生作答文件长度为'" + nKsFileLen + "';标准答案文件长度为'" + nStdFileLen + "'";
                log.Debug(ksAnw.KsAnswerDescription);

                if (nStdFileLen == nKsFileLen)
                {
                    ksAnw.KsAnswerTxt = "true";
                }
                else
                {
                    ksAnw.KsAnswerTxt = "false";
                }
            }
            else if (CompareType == CommonUtils.ProgrammingScoreUtils.Compare_Type_ReadFileText)  //--- 读取文件内容
            {
                List<string> lstKsFile = ReadFileUtils.ReadFileStringList(objFile);
                string strRead = "";

                // Row 0 joins all lines with "#". Any other Row picks one line counting from 1, so
                // Row must not be negative.
                if (Row == 0)
                {
                    strRead = string.Join("#", lstKsFile);
                }
                else
                {
                    if (Row <= lstKsFile.Count())
                    {
                        strRead = lstKsFile[Row - 1];
                    }
                    else
                    {
                        // A Row past the end becomes a text naming that row, which is then handled
                        // like a line that was read.
                        strRead = Row.ToString() + "行不存在";
                    }
                }

                if (!string.IsNullOrEmpty(Find))
                {
                    // With Find set, the answer comes from bool.ToString(), so it is "True" or
                    // "False" with a capital, unlike the lower-case results of the other branches.
                    // Spaces are ignored on both sides, and matching is case-sensitive.
                    strRead = strRead.Replace(" ", "").Contains(Find.Replace(" ", "")).ToString();
                }
                else
                {
                    // Without Find, the text itself is the answer, with spaces and NUL characters
                    // removed.
                    strRead = strRead.Replace(" ", "").Replace("\0", "");
                }

                ksAnw.KsAnswerTxt = strRead;

            }

            // A CompareType outside the three constants returns the answer with nothing set.
            return ksAnw;
        }

        /// <summary>
        /// 打印输出配置对象信息。。
        /// </summary>
        /// <returns>返回信息。</returns>
        public string GetFindParseParamToString()
        {
            string descTypeKind = GetCompareDescByType(CompareType);
            return "标准作答输出文件'" + SysStdFile + "' 比较类型为:'" + descTypeKind + "'";
        }

        private string GetCompareDescByType(int compType)
        {
            if (compType == CommonUtils.ProgrammingScoreUtils.Compare_Type_Text)  //--- 比较文本输出
            {
                return "比较文本内容";
            }
            else if (compType == CommonUtils.ProgrammingScoreUtils.Compare_Type_FileSize)  //--- 比较文件大小
            {
                return "比较文件大小";
            }
            else if (compType == CommonUtils.ProgrammingScoreUtils.Compare_Type_ReadFileText)  //--- 读取文件内容
            {
                return "读取文件内容";
            }

            // An unknown type is described as an empty string.
            return String.Empty;
        }
        #endregion
    }
}
