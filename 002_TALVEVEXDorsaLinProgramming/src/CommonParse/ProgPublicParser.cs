/*
 * Pulls answer fragments out of program text between start and end markers, and inspects the
 * Begin...End blocks of VB form text. AnalyticalPrograming and VBAnalyticalPrograming split the
 * content at each end marker and keep the SEQ-th piece that holds a start marker. They strip
 * comments with HandleNotes or VBHandleNotes and return the piece through
 * HandleFormat.RecoveryJavaAndCAndCPlusStringFormat. With no end marker they fall back to
 * GetNoMarkEndAnalyticalPrograming. StrFormatting fills the two dictionaries that every recovery
 * call reads, so parse calls on one instance share that state. The VB helpers return strings such
 * as "True", "False" or a message text rather than booleans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using TALVEVEX.DorsaLin.Programming.CommonUtils;
using TALVEVEX.DorsaLin.Programming.XmlParseOfProg;

namespace TALVEVEX.DorsaLin.Programming.CommonParse
{
    /// <summary>
    /// 解析C/C++、Java、VB、Web程序
    /// </summary>
    public class ProgPublicParser
    {
        #region 解析C/C++、Java程序

        /// <summary>
        /// 解析分析文件。
        /// </summary>
        /// <param name="AnalyticalContent">需要解析的主体内容。</param>
        /// <param name="MarkStart">值的开始标记。</param>
        /// <param name="MarkEnd">值的结束标记。</param>
        /// <param name="SEQ">值的编号。</param>
        /// <returns>解析后的值。</returns>
        public string AnalyticalPrograming(string AnalyticalContent, string MarkStart, string MarkEnd, int SEQ)
        {
            StringBuilder sbMark = new StringBuilder(string.Empty);

            // Content and SEQ are checked before anything is trimmed; an SEQ of 0 or less is
            // refused here, so the index step below never goes negative.
            if (string.IsNullOrEmpty(AnalyticalContent))
            {
                throw new IllegalMarkParamException("文件内容", "文件内容不能为空。");
            }
            if (SEQ < 1)
            {
                throw new IllegalMarkParamException("试题编号", "定义的参数序号必须大于等于1");
            }

            // Whitespace around the markers is ignored, so " {" and "{" search for the same
            // marker.
            AnalyticalContent = AnalyticalContent.Trim();
            MarkEnd = MarkEnd.Trim();
            MarkStart = MarkStart.Trim();

            #region 参数校验

            if (string.IsNullOrEmpty(MarkStart))
            {
                throw new IllegalMarkParamException("值标记", "定义的值的开始标记或结束标记不能为空");
            }

            // An end marker that is blank after trimming switches to the no-end mode, which picks
            // the SEQ-th copy of the start marker instead of the SEQ-th piece.
            if (string.IsNullOrEmpty(MarkEnd))
            {
                return GetNoMarkEndAnalyticalPrograming(AnalyticalContent, MarkStart, SEQ);
            }

            #endregion 参数校验

            // Both markers only need to appear somewhere in the content; each piece is still
            // checked for a start marker on its own below.
            if (AnalyticalContent.IndexOf(MarkEnd, StringComparison.OrdinalIgnoreCase) > -1 && AnalyticalContent.IndexOf(MarkStart, StringComparison.OrdinalIgnoreCase) > -1)
            {
                // The end marker, in any letter case as in the presence check above, is swapped for
                // a placeholder before splitting; each piece then holds text up to one end marker.
                string[] strAry = ReplaceMark(AnalyticalContent, MarkEnd, ProgrammingScoreUtils.StrMarkEndSplitConst).Split(new string[] { ProgrammingScoreUtils.StrMarkEndSplitConst }, StringSplitOptions.RemoveEmptyEntries);
                List<string> ListStrAry = new List<string>();
                for (int i = 0; i < strAry.Count(); i++)
                {
                    // Tabs are removed entirely, not replaced by spaces, before the start marker
                    // is searched.
                    string str = strAry[i].Trim().Replace("\t", null);
                    int markStartIndex = str.IndexOf(MarkStart, StringComparison.OrdinalIgnoreCase);
                    if (markStartIndex > -1)
                    {
                        // Text before the first start marker in the piece is dropped, and then
                        // every copy of the start marker is removed. For example, "A{x}B{y}" with
                        // "{" and "}" yields pieces "A{x" and "B{y" (the empty tail after the last
                        // "}" is removed), which become "x" and "y".
                        str = str.Substring(markStartIndex, str.Length - markStartIndex);
                        str = ReplaceMark(str, MarkStart, "");
                        StringBuilder sbStr = new StringBuilder(str);
                        str = StrFormatting(sbStr);
                        // With IsHasMark true, the surviving lines are trimmed and joined with no
                        // separator, so the fragment becomes one line.
                        HandleNotes(ref str, true);
                        ListStrAry.Add(str);
                    }
                }

                // Only pieces that held a start marker are counted, so SEQ numbers marked
                // fragments, not raw pieces; in the example above SEQ 2 gives "y" and SEQ 3
                // throws.
                int iLength = ListStrAry.Count();

                if (SEQ > iLength)
                {
                    throw new IllegalMarkParamException("试题编号", "定义的答案编号不在解析后范围之内...");
                }

                if (ListStrAry != null && ListStrAry.Count() > 0)
                {
                    //序列号从1开始，数组列表从0开始，处理编号的正确性。
                    SEQ--;

                    //返回对应位置的数据。
                    sbMark.Append(ListStrAry[SEQ]);
                }
                // The fragment is restored with the dictionaries built by every StrFormatting call
                // made so far on this instance.
                return HandleFormat.RecoveryJavaAndCAndCPlusStringFormat(sbMark.ToString(), DicDoubleMark, DicSingleMark);
            }
            else
            {
                throw new IllegalMarkParamException("值标记", "在文本中找不到指定的开始标记或结束标记");
            }
        }

        /// <summary>
        /// 解析无结尾标记的分析文件。
        /// </summary>
        /// <param name="AnalyticalContent">需要解析的主体内容。</param>
        /// <param name="MarkStart">值的开始标记。</param>
        /// <param name="SEQ">值开始标记重复的次序。</param>
        /// <returns></returns>
        private string GetNoMarkEndAnalyticalPrograming(string AnalyticalContent, string MarkStart, int SEQ)
        {
            StringBuilder sbMark = new StringBuilder(string.Empty);
            int markIndex = 0;
            // A start marker missing from the whole content throws here with its own message,
            // before the counting loop runs.
            if (AnalyticalContent.IndexOf(MarkStart, StringComparison.OrdinalIgnoreCase) <= -1)
            {
                throw new IllegalMarkParamException("开始标记", "开始标记：‘" + MarkStart + "’在解析文档中没有找到...");
            }

            int startIndex = 0;
            // The start marker is searched SEQ times, each search beginning after the previous
            // hit; fewer hits than SEQ is an error.
            for (int index = 0; index < SEQ; index++)
            {
                if (AnalyticalContent.IndexOf(MarkStart, startIndex, StringComparison.OrdinalIgnoreCase) > -1)
                {
                    markIndex = AnalyticalContent.IndexOf(MarkStart, startIndex, StringComparison.OrdinalIgnoreCase);
                    startIndex = markIndex + MarkStart.Length;
                }
                else
                {
                    throw new IllegalMarkParamException("试题编号", "定义的答案编号不在解析后范围之内...");
                }
            }

            // After the loop, startIndex is just past the SEQ-th start marker. For "ab @cd @ef"
            // with marker "@" and SEQ 2, the hits are at 3 and 7, startIndex becomes 8, and
            // subContent is "ef".
            string subContent = AnalyticalContent.Substring(startIndex);
            // Splitting on the start marker and taking the first non-empty piece keeps only the
            // text up to the next start marker.
            string[] strAry = ReplaceMark(subContent, MarkStart, ProgrammingScoreUtils.StrMarkEndSplitConst).Split(new string[] { ProgrammingScoreUtils.StrMarkEndSplitConst }, StringSplitOptions.RemoveEmptyEntries);

            if (strAry != null && strAry.Count() > 0)
            {
                subContent = strAry[0];
                subContent = StrFormatting(new StringBuilder(subContent));

                // IsHasMark false keeps line breaks, so the lines can be told apart below.
                HandleNotes(ref subContent, false);

                string[] arrySubcontent = subContent.Trim().Replace("\r\n", ProgrammingScoreUtils.StrParaSplitConst).Split(new string[] { ProgrammingScoreUtils.StrParaSplitConst }, StringSplitOptions.RemoveEmptyEntries);

                // Only the first non-empty line of the fragment is returned; if no line survives,
                // the method falls through to the empty string.
                foreach (string str in arrySubcontent)
                {
                    string onlyStr = str;
                    if (!string.IsNullOrEmpty(onlyStr))
                    {
                        sbMark.Append(onlyStr);
                        return HandleFormat.RecoveryJavaAndCAndCPlusStringFormat(sbMark.ToString(), DicDoubleMark, DicSingleMark);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces every copy of the marker, in any letter case, as the markers are also found.
        /// </summary>
        private static string ReplaceMark(string content, string mark, string replacement)
        {
            return Regex.Replace(content, Regex.Escape(mark), replacement, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The two dictionaries are per-instance state. StrFormatting passes them by ref to
        /// HandleFormat.HandleStringFormat, and every recovery call reads them; this class does not
        /// clear them between calls.
        /// </summary>
        private Dictionary<string, string> DicDoubleMark = new Dictionary<string, string>();
        private Dictionary<string, string> DicSingleMark = new Dictionary<string, string>();
        /// <summary>
        /// Incremented before each HandleStringFormat call, so the first call passes 1 and each
        /// later call on the instance passes the next number.
        /// </summary>
        private int WhileNum = 0;

        /// <summary>
        /// 字符串格式转换
        /// </summary>
        /// <param name="strScore"></param>
        /// <returns></returns>
        private string StrFormatting(StringBuilder strScore)
        {
            string strMark = string.Empty;
            // The text is trimmed before formatting; the caller's StringBuilder is only read.
            string strProcessed = strScore.ToString().Trim();
            WhileNum++;
            strMark = HandleFormat.HandleStringFormat(strProcessed, ref DicDoubleMark, ref DicSingleMark, WhileNum);
            return strMark;
        }

        /// <summary>
        /// 去除注释文本
        /// </summary>
        /// <param name="Content">程序主体</param>
        private void HandleNotes(ref string Content, bool IsHasMark)
        {
            StringBuilder sbNotes = new StringBuilder("");
            string subCont = "";
            // flag is 1 after a line opens a block comment without closing it. While it is 1, a
            // line with no comment markers is dropped whole, and a line holding only a closing
            // marker resets it to 0.
            int flag = 0;
            // The text is split into lines on CRLF only, and empty lines are discarded by the
            // split.
            string[] strings = Content.Trim().Replace("\r\n", ProgrammingScoreUtils.StrParaSplitConst).Split(new string[] { ProgrammingScoreUtils.StrParaSplitConst }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in strings)
            {
                subCont = str;
                if (!string.IsNullOrWhiteSpace(subCont))
                {
                    string notes = "";
                    if (subCont.Contains("/*") && !subCont.Contains("*/"))
                    {
                        flag = 1;
                        int index1 = subCont.IndexOf("/*");
                        notes = subCont.Substring(index1, subCont.Length - index1);
                    }
                    else if (!subCont.Contains("/*") && subCont.Contains("*/"))
                    {
                        flag = 0;
                        int index2 = subCont.IndexOf("*/");
                        notes = subCont.Substring(0, index2 + "*/".Length);
                    }
                    else if (subCont.Contains("/*") && subCont.Contains("*/"))
                    {
                        int index3 = subCont.IndexOf("/*");
                        int index4 = subCont.IndexOf("*/");
                        notes = subCont.Substring(index3, index4 - index3 + "*/".Length);
                    }
                    else if (subCont.Contains("<!--") && !subCont.Contains("-->"))
                    {
                        flag = 1;
                        int index1 = subCont.IndexOf("<!--");
                        notes = subCont.Substring(index1, subCont.Length - index1);
                    }
                    else if (!subCont.Contains("<!--") && subCont.Contains("-->"))
                    {
                        flag = 0;
                        int index2 = subCont.IndexOf("-->");
                        notes = subCont.Substring(0, index2 + "-->".Length);
                    }
                    else if (subCont.Contains("<!--") && subCont.Contains("-->"))
                    {
                        int index3 = subCont.IndexOf("<!--");
                        int index4 = subCont.IndexOf("-->");
                        notes = subCont.Substring(index3, index4 - index3 + "-->".Length);
                    }
                    else if (flag == 1)
                    {
                        subCont = "";
                    }
                    if (notes != "")
                    {
                        subCont = subCont.Replace(notes, null);
                    }

                    // After any block comment has been removed, a "//" cuts the rest of the line.
                    if (subCont.Contains("//"))
                    {
                        int index = subCont.IndexOf("//");
                        notes = subCont.Substring(index, subCont.Length - index);
                    }
                    if (notes != "")
                    {
                        subCont = subCont.Replace(notes, null);
                    }
                    if (!string.IsNullOrEmpty(subCont))
                    {
                        if (IsHasMark)
                        {
                            // In mark mode the lines are trimmed and glued together with no
                            // separator.
                            sbNotes.Append(subCont.Trim());
                        }
                        else
                        {
                            // In the other mode a line made only of '*' and whitespace is dropped,
                            // and every other line is kept with CRLF.
                            if (!string.IsNullOrWhiteSpace(subCont.Replace("*", "")))
                            {
                                sbNotes.Append(subCont + "\r\n");
                            }
                        }
                    }
                }
            }
            Content = sbNotes.ToString();
        }
        #endregion

        #region 解析VB程序

        /// <summary>
        /// VB解析分析文件。
        /// </summary>
        /// <param name="AnalyticalContent">需要解析的主体内容。</param>
        /// <param name="MarkStart">值的开始标记。</param>
        /// <param name="MarkEnd">值的结束标记。</param>
        /// <param name="SEQ">值的编号。</param>
        /// <returns>解析后的值。</returns>
        public string VBAnalyticalPrograming(string AnalyticalContent, string MarkStart, string ParaFlag, int FlagSeq, int ParaRow, string MarkEnd, int SEQ)
        {
            // The parameters are ParaFlag (a statement text inside the marked block), FlagSeq
            // (which copy of that statement) and ParaRow (which line after it).
            StringBuilder sbMark = new StringBuilder(string.Empty);

            if (string.IsNullOrEmpty(AnalyticalContent))
            {
                throw new IllegalMarkParamException("文件内容", "文件内容不能为空。");
            }
            if (SEQ < 1)
            {
                throw new IllegalMarkParamException("试题编号", "定义的参数序号必须大于等于1");
            }

            AnalyticalContent = AnalyticalContent.Trim();
            MarkEnd = MarkEnd.Trim();
            MarkStart = MarkStart.Trim();
            // ParaFlag is trimmed like the markers, so a blank ParaFlag counts as no statement
            // filter.
            ParaFlag = ParaFlag.Trim();

            #region 参数校验

            if (string.IsNullOrEmpty(MarkStart))
            {
                throw new IllegalMarkParamException("值标记", "定义的值的开始标记或结束标记不能为空");
            }
            // VB comments are stripped from the whole content first, with lines kept, so a marker
            // written inside a comment is not found.
            VBHandleNotes(ref AnalyticalContent, false);
            if (string.IsNullOrEmpty(MarkEnd))
            {
                // Without an end marker, a given ParaFlag takes the place of MarkStart as the
                // marker whose SEQ-th copy is searched.
                if (string.IsNullOrEmpty(ParaFlag))
                {
                    return GetNoMarkEndAnalyticalPrograming(AnalyticalContent, MarkStart, SEQ);
                }
                else
                {
                    return GetNoMarkEndAnalyticalPrograming(AnalyticalContent, ParaFlag, SEQ);
                }
            }

            #endregion 参数校验

            if (AnalyticalContent.IndexOf(MarkEnd, StringComparison.OrdinalIgnoreCase) > -1 && AnalyticalContent.IndexOf(MarkStart, StringComparison.OrdinalIgnoreCase) > -1)
            {
                // The caller's ParaFlag is saved because ParaFlag is rewritten below, and the
                // catch message needs the original text.
                string originalParaFlag = ParaFlag;
                try
                {
                    string[] strAry = ReplaceMark(AnalyticalContent, MarkEnd, ProgrammingScoreUtils.StrMarkEndSplitConst).Split(new string[] { ProgrammingScoreUtils.StrMarkEndSplitConst }, StringSplitOptions.RemoveEmptyEntries);
                    List<string> ListStrAry = new List<string>();

                    for (int i = 0; i < strAry.Count(); i++)
                    {
                        string str = strAry[i].Trim().Replace("\t", null);
                        int markStartIndex = str.IndexOf(MarkStart, StringComparison.OrdinalIgnoreCase);
                        if (markStartIndex > -1)
                        {
                            // The rest of the start marker's line is dropped by cutting from its
                            // first CRLF. A piece with no line break after the marker makes
                            // Substring throw, and the catch turns that into the not-written
                            // message.
                            str = "~" + str.Substring(markStartIndex, str.Length - markStartIndex);
                            str = ReplaceMark(str.Substring(str.IndexOf("\r\n")), MarkStart, "");
                            // With no ParaFlag the piece is joined into one line with spaces. With
                            // a ParaFlag the lines are kept, because the row selection below
                            // splits on CRLF.
                            VBHandleNotes(ref str, string.IsNullOrEmpty(ParaFlag));
                            ListStrAry.Add(str);
                        }
                    }

                    int iLength = ListStrAry.Count();

                    if (SEQ > iLength)
                    {
                        throw new IllegalMarkParamException("试题编号", "定义的答案编号不在解析后范围之内...");
                    }

                    if (ListStrAry != null && ListStrAry.Count() > 0)
                    {
                        //序列号从1开始，数组列表从0开始，处理编号的正确性。
                        SEQ--;

                        //处理截取分隔符
                        if (!string.IsNullOrEmpty(ParaFlag))
                        {
                            // "|" is used as a plain split text. Any other flag is turned into a
                            // regex and its matches are swapped for a token.
                            if (ParaFlag != "|")
                            {
                                // Escaping runs before spaces are replaced, so the "(" of the
                                // inserted "([ ]*)" is not escaped. Each space matches any run of
                                // spaces, even none: "If a" becomes "If([ ]*)a" and matches "Ifa"
                                // and "If   a".
                                string[] markStrs = new string[] { "（", "*", "+", "?", "|", "{", "[", "(", ")", "^", "$", ".", "#", "=" };
                                for (int index = 0; index < markStrs.Length; index++)
                                {
                                    ParaFlag = ParaFlag.Replace(markStrs[index], "\\" + markStrs[index]);
                                }
                                // In a regex replacement "$$" writes a single "$", so each match
                                // becomes "@@##$#", the same text ParaFlag is set to next.
                                ListStrAry[SEQ] = Regex.Replace(ListStrAry[SEQ], ParaFlag.Replace(" ", "([ ]*)"), "@@##$$#", RegexOptions.IgnoreCase);
                                ParaFlag = "@@##$#";
                            }

                            int paraFlagIndex = ListStrAry[SEQ].IndexOf(ParaFlag, StringComparison.OrdinalIgnoreCase);
                            // With the "|" flag, a non-zero ParaRow is enough to go on even if "|"
                            // does not occur in the piece.
                            if (paraFlagIndex != -1 || (ParaRow != 0 && ParaFlag == "|"))
                            {
                                //处理取参数
                                string[] paraRows = ("~|" + ListStrAry[SEQ]).Split(new string[] { (ParaFlag) }, StringSplitOptions.RemoveEmptyEntries);
                                // Too few flag copies throw, and the catch below turns that into a
                                // message.
                                if (paraRows.Count() >= FlagSeq + 1)
                                {
                                    // A FlagSeq of 0 is treated as 1. The "~" keeps entry 0
                                    // present even when nothing follows the flag on its line, so
                                    // row numbers do not shift after empty entries are removed.
                                    paraRows = ("~" + paraRows[FlagSeq == 0 ? 1 : FlagSeq]).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                                    int rowOffset = ParaFlag != "|" ? 0 : -1;
                                    // For a normal flag, entry 0 is the rest of the flag's line,
                                    // so ParaRow 0 or 1 gives the first line below it and ParaRow
                                    // 2 the second. For "|" the offset is -1, so ParaRow 0 or 1
                                    // gives entry 0 and ParaRow 3 gives entry 2.
                                    ParaRow = ParaRow == 0 ? 1 + rowOffset : ParaRow + rowOffset;
                                    ListStrAry[SEQ] = paraRows.Count() > 0 ? paraRows[ParaRow] : "";

                                    if (ParaFlag == "|")
                                    {
                                        // For "|", entry 0 carries the "~" added above, which is
                                        // trimmed away here.
                                        ListStrAry[SEQ] = ListStrAry[SEQ].Trim(new char[] { '~' });
                                    }
                                }
                                else
                                {
                                    throw new IllegalMarkParamException("试题子编号", "定义的答案编号不在解析后范围之内...");
                                }
                            }
                        }
                        sbMark.Append((ListStrAry[SEQ]).Trim());
                    }
                }
                catch
                {
                    if (ParaFlag == "|")
                    {

                        // When the row lookup failed, ParaRow already holds the -1 offset, so +1
                        // reports the row the caller asked for; for example, ParaRow 3 became 2
                        // and is shown as row 3.
                        return "未编写\"" + MarkStart + "..." + MarkEnd + "\"" + (ParaRow > 1 ? "下第" + (ParaRow + 1) + "行" : "") + "代码";
                    }
                    return "未编写\"" + MarkStart + "..." + MarkEnd + "\"中'" + originalParaFlag + "'语句" + (ParaRow > 1 ? "下第" + ParaRow + "行" : "") + "代码";
                }
                //===============================
                //还原数据
                //===============================
                return HandleFormat.RecoveryJavaAndCAndCPlusStringFormat(sbMark.ToString(), DicDoubleMark, DicSingleMark);
            }
            else
            {
                // Unlike AnalyticalPrograming, missing markers give a message here instead of an
                // exception.
                return "未编写\"" + MarkStart + "..." + MarkEnd + "\"代码";
            }
        }

        /// <summary>
        /// 去除VB注释文本
        /// </summary>
        /// <param name="Content">程序主体</param>
        private void VBHandleNotes(ref string Content, bool IsHasMark)
        {
            StringBuilder sbNotes = new StringBuilder("");
            string subCont = "";
            string[] strings = Content.Trim().Replace("\r\n", ProgrammingScoreUtils.StrParaSplitConst).Split(new string[] { ProgrammingScoreUtils.StrParaSplitConst }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in strings)
            {
                subCont = str;
                if (!string.IsNullOrWhiteSpace(subCont))
                {
                    string notes = "";

                    // A line whose first non-space character is an apostrophe is a comment as a
                    // whole.
                    if (subCont.Contains("'") && subCont.Replace(" ", "")[0] == '\'')
                    {
                        notes = subCont;
                    }
                    else if (subCont.ToUpper().Replace("  ", " ").Contains(": REM "))
                    {
                        int index1 = subCont.ToUpper().Replace("  ", " ").IndexOf(": REM ");
                        notes = subCont.Replace("  ", " ").Substring(index1);
                    }
                    else
                    {
                        if (subCont.Contains(" '"))
                        {
                            int index1 = 0;
                            // An apostrophe after a space starts a comment only when the text
                            // before it holds an even number of double quotes. For x = "a 'b"
                            // 'note, the first split point has one quote and is skipped; the
                            // second has two, so " 'note" is cut.
                            string[] strings1 = subCont.Replace(" '", ProgrammingScoreUtils.StrParaSplitConst).Split(new string[] { ProgrammingScoreUtils.StrParaSplitConst }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string element in strings1)
                            {
                                if (!string.IsNullOrEmpty(element) && NumOfCharCount(subCont.Substring(0, index1 + element.Length), "\"") % 2 == 0)
                                {
                                    notes = subCont.Substring(index1 + element.Length);
                                    break;
                                }
                                // index1 is moved past the element and the two-character separator
                                // to stay aligned with subCont.
                                index1 += " '".Length + element.Length;
                            }
                        }
                    }
                    if (notes != "")
                    {
                        subCont = subCont.Replace(notes, null);
                    }
                    if (!string.IsNullOrEmpty(subCont))
                    {
                        if (IsHasMark)
                        {
                            // In mark mode the trimmed lines are joined with one space; otherwise
                            // each line keeps a CRLF.
                            sbNotes.Append(subCont.Trim() + " ");
                        }
                        else
                        {
                            sbNotes.Append(subCont + "\r\n");
                        }
                    }
                }
            }
            Content = sbNotes.ToString();
        }
        /// <summary>
        /// 查找某字符在字符串中的个数
        /// </summary>
        /// <param name="content"></param>
        /// <param name="Character"></param>
        /// <returns></returns>
        public int NumOfCharCount(string content, string Character)
        {
            // Counts non-overlapping copies, ignoring case; "aaa" holds "aa" once.
            int count = 0;
            int i = 0;
            while ((i = content.IndexOf(Character, i, StringComparison.OrdinalIgnoreCase)) != -1)
            {
                count++;
                i = i + Character.Length;
            }
            return count;
        }

        /// <summary>
        /// 判断控件是否存在 True:存在 False:不存在或不完整
        /// </summary>
        /// <param name="AnalyticalContent">需要解析的主体内容。</param>
        /// <param name="CtrlName">查找控件名称。</param>
        /// <returns></returns>
        public string IsExistsControl(string AnalyticalContent, string CtrlName)
        {
            // Comments are stripped on each call, including on the recursive calls.
            VBHandleNotes(ref AnalyticalContent, false);
            if (AnalyticalContent.IndexOf(CtrlName, StringComparison.OrdinalIgnoreCase) != -1)
            {
                int nameEndIndex = AnalyticalContent.IndexOf(CtrlName, StringComparison.OrdinalIgnoreCase) + CtrlName.Length;
                if (AnalyticalContent.Length > nameEndIndex)
                {
                    // A hit counts only if the next character is whitespace or the text ends right
                    // after it. Otherwise the search goes on in the text after the hit, so "Text1"
                    // is not matched inside "Text10".
                    if (AnalyticalContent.Substring(nameEndIndex, 1).Trim() == "" || AnalyticalContent.Substring(nameEndIndex, 1).Trim() == "\n")
                    {
                        return "True";
                    }
                    else
                    {
                        return IsExistsControl(AnalyticalContent.Substring(nameEndIndex), CtrlName);
                    }
                }
                else
                {
                    return "True";
                }
            }
            return "False";
        }

        /// <summary>
        /// 计算控件数量
        /// </summary>
        /// <param name="AnalyticalContent"></param>
        /// <param name="CtrlName"></param>
        /// <returns></returns>
        public string CtlDefCount(string AnalyticalContent, string CtrlName)
        {
            VBHandleNotes(ref AnalyticalContent, false);
            // All spaces are removed from both sides and both are uppercased, so the name must
            // match a whole line up to its CRLF, whatever its spacing or case.
            AnalyticalContent = AnalyticalContent.ToUpper().Replace(" ", "");
            CtrlName= CtrlName.ToUpper().Replace(" ", "");
            int CtlDefCount = 0;
            while (AnalyticalContent.IndexOf(CtrlName + "\r\n") != -1)
            {
                CtlDefCount++;
                // The search goes on past each hit, so each line is counted once.
                AnalyticalContent = AnalyticalContent.Substring(AnalyticalContent.IndexOf(CtrlName+"\r\n") + CtrlName.Length);
            }
            return CtlDefCount.ToString();
        }
        /// <summary>
        /// 获取控件属性值
        /// </summary>
        /// <param name="AnalyticalContent">解析内容</param>
        /// <param name="CtrlName">要获取属性的控件名</param>
        /// <param name="AttrName">要获取的属性名</param>
        /// <param name="Tag">此控件的Tag属性值，用于区分有多个相同控件的情况下</param>
        /// <param name="ParentCtl">要查找的控件的父控件名，用于区分当要查找的控件有多个同名控件，而且它们的Tag属性也相同的情况拿使用</param>
        /// <returns></returns>
        public string GetCtlAttr(string AnalyticalContent, string CtrlName, string AttrName, string Tag, string ParentCtl)
        {
            // The control must exist and, when a parent is named, the parent must exist and
            // contain it. Each failure returns a message with the "Begin VB." prefix removed.
            if (IsExistsControl(AnalyticalContent, CtrlName) != "True") return "未定义控件" + CtrlName.Replace("  ", " ").Replace("Begin VB.", "").Trim();
            if (!string.IsNullOrEmpty(ParentCtl.Trim()) && IsExistsControl(AnalyticalContent, ParentCtl) != "True") return "未定义父控件" + ParentCtl.Replace("  ", " ").Replace("Begin VB.", "").Trim();

            if (!string.IsNullOrEmpty(ParentCtl.Trim()) && IsCtl1IncludeCtl2(AnalyticalContent, ParentCtl, CtrlName) != "True") return "在" + ParentCtl.Replace("  ", " ").Replace("Begin VB.", "").Trim() + "中未定义控件" + CtrlName.Replace("  ", " ").Replace("Begin VB.", "").Trim();

            VBHandleNotes(ref AnalyticalContent, false);
            string attrValue = "";


            if (AnalyticalContent.IndexOf(CtrlName, StringComparison.OrdinalIgnoreCase) != -1)//截取控件主体
            {
                int intStartpoint = AnalyticalContent.IndexOf(CtrlName, StringComparison.OrdinalIgnoreCase);
                // The block runs from the first mention of the control to the last line that is
                // the control name followed by " \r\n", and then on to the next "End\r\n".
                int intEndpoint = AnalyticalContent.LastIndexOf(CtrlName + " \r\n", StringComparison.OrdinalIgnoreCase);

                string m_strCtrlStart = AnalyticalContent.Substring(intStartpoint, intEndpoint - intStartpoint);
                string m_strEnd = "";
                m_strEnd = AnalyticalContent.Substring(intEndpoint);
                m_strEnd = m_strEnd.Substring(0, m_strEnd.IndexOf("End\r\n", StringComparison.OrdinalIgnoreCase));
                string m_strCtrlHandle = m_strCtrlStart + m_strEnd;


                // For the " Text" attribute the split key gains " \r", so the block is split only
                // where the name ends a line, not at every mention.
                if (AttrName == " Text") CtrlName += " \r";

                string[] strs = Regex.Split(m_strCtrlHandle, CtrlName, RegexOptions.IgnoreCase);

                // Literal backslash-n and backslash-r in Tag are turned into real line-break
                // characters.
                Tag = Tag.Replace("\\n", "\n").Replace("\\r", "\r");

                foreach (string str in strs)
                {
                    // A section qualifies if it holds the attribute and, when a Tag is given,
                    // holds the Tag once spaces and both kinds of quotes are removed.
                    if (str.IndexOf(AttrName, StringComparison.OrdinalIgnoreCase) != -1 && (string.IsNullOrEmpty(Tag) || !str.Replace(" ", "").Replace("'", "").Replace("\"", "").IndexOf(Tag, StringComparison.OrdinalIgnoreCase).Equals(-1)))//这个小段包含需要属性并且这个属性与Text属性相同
                    {
                        string attrText = str.Substring(str.IndexOf(AttrName, StringComparison.OrdinalIgnoreCase));
                        string[] strs1 = attrText.Split(new char[] { '\n' });
                        int p = 0;
                        while ((p = strs1[0].IndexOf(AttrName, StringComparison.OrdinalIgnoreCase)) >= 0)
                        {
                            strs1[0] = strs1[0].Substring(0, p) + strs1[0].Substring(p + AttrName.Length);//去掉所有中间的AttrName
                        }


                        // Only the attribute's own line is used. Trim removes the trailing "\r"
                        // before the quotes are trimmed, so Caption = "OK" gives OK. The values of
                        // all qualifying sections are joined with spaces.
                        attrValue = attrValue + " " + strs1[0].Replace("=", "").Trim().Trim(new char[] { '"' });//去掉=和前后""
                    }
                }
            }
            // An unset Caption, Text, Interval or Enabled gives an empty string; any other unset
            // attribute gives a message.
            if (attrValue == "" && (AttrName.IndexOf("Caption", StringComparison.OrdinalIgnoreCase) != -1 || AttrName.IndexOf("Text", StringComparison.OrdinalIgnoreCase) != -1
                || AttrName.IndexOf("Interval", StringComparison.OrdinalIgnoreCase) != -1 || AttrName.IndexOf("Enabled", StringComparison.OrdinalIgnoreCase) != -1))//caption text interval enable属性的默认值
            {
                return "";
            }
            return attrValue == "" ? "未设置该属性" : attrValue.Trim(new char[] { ' ' });
        }


        /// <summary>
        /// 判断第一个控件是否完全包含第二个控件 True:完全包含 False:否
        /// </summary>
        /// <param name="AnalyticalContent"></param>
        /// <param name="BeginFlag"></param>
        /// <param name="EndFlag"></param>
        /// <returns></returns>
        public string IsCtl1IncludeCtl2(string AnalyticalContent, string BeginFlag, string EndFlag)
        {
            VBHandleNotes(ref AnalyticalContent, false);//============去掉程序注释语句

            if (IsExistsControl(AnalyticalContent, BeginFlag) != "True") return "未定义控件" + BeginFlag.Replace("  ", " ").Replace("Begin VB.", "").Trim();
            if (!string.IsNullOrEmpty(EndFlag.Trim()) && IsExistsControl(AnalyticalContent, EndFlag) != "True") return "未定义控件" + EndFlag.Replace("  ", " ").Replace("Begin VB.", "").Trim();

            // All spaces are removed and "\r\n" is added to both names, so each name must end its
            // declaration line.
            AnalyticalContent = AnalyticalContent.Replace(" ", "");
            BeginFlag = BeginFlag.Replace(" ", "") + "\r\n";
            EndFlag = EndFlag.Replace(" ", "") + "\r\n";
            int startPointOforigin = AnalyticalContent.IndexOf(BeginFlag, StringComparison.OrdinalIgnoreCase);
            int endPointOforigin = AnalyticalContent.IndexOf(EndFlag, StringComparison.OrdinalIgnoreCase);
            // The parent's declaration must come before the child's; otherwise the result is
            // "False".
            if (startPointOforigin >= endPointOforigin)
            {
                return "False";
            }
            else
            {
                startPointOforigin = startPointOforigin + BeginFlag.Length;
                string subAnalyticalContent = AnalyticalContent.Substring(startPointOforigin, endPointOforigin - startPointOforigin);

                // The text is cut back to its last line break before counting.
                if (subAnalyticalContent.LastIndexOf("\n") != -1)
                {
                    subAnalyticalContent = subAnalyticalContent.Substring(0, subAnalyticalContent.LastIndexOf("\n"));
                }

                int beginCount = 0;
                int endPointOfsubSstr = 0;

                // "Begin" and "End" are counted as case-sensitive substrings between the two
                // declarations.
                while (subAnalyticalContent.IndexOf("Begin", endPointOfsubSstr) != -1)
                {
                    endPointOfsubSstr = subAnalyticalContent.IndexOf("Begin", endPointOfsubSstr);
                    beginCount = beginCount + 1;
                    endPointOfsubSstr = endPointOfsubSstr + "Begin".Length;
                }

                int endCount = 0;
                int endPointOfsubSstrEnd = 0;
                while (subAnalyticalContent.IndexOf("End", endPointOfsubSstrEnd) != -1)
                {
                    endPointOfsubSstrEnd = subAnalyticalContent.IndexOf("End", endPointOfsubSstrEnd);
                    endCount = endCount + 1;
                    endPointOfsubSstrEnd = endPointOfsubSstrEnd + "End".Length;
                }

                // Equal counts mean every block opened after the parent line closes before the
                // child line, and no End closes the parent first. For example, a closed sibling
                // block gives 1 and 1, so the result is "True".
                if ((beginCount - endCount) == 0)
                {
                    return "True";
                }
                else
                    return "False";

            }

        }

        /// <summary>
        /// 判断第一个控件的位置范围是否完全包含第二个控件 True:完全包含 False:否
        /// </summary>
        /// <param name="AnalyticalContent"></param>
        /// <param name="ParentCtl"></param>
        /// <param name="SonCtl"></param>
        /// <returns></returns>
        public string IsCtl1IncludeCtl2Ofposition(string AnalyticalContent, string ParentCtl, string SonCtl)
        {
            string rtnResult = "False";
            try
            {
                // A missing or non-numeric attribute, such as the "未设置该属性" message, makes
                // Convert.ToInt32 throw, and the empty catch leaves the result "False".
                int height1 = Convert.ToInt32(GetCtlAttr(AnalyticalContent, ParentCtl, "Height", "", ""));
                int top1 = Convert.ToInt32(GetCtlAttr(AnalyticalContent, ParentCtl, "Top", "", ""));
                int height2 = Convert.ToInt32(GetCtlAttr(AnalyticalContent, SonCtl, "Height", "", ""));
                int top2 = Convert.ToInt32(GetCtlAttr(AnalyticalContent, SonCtl, "Top", "", ""));
                int width1 = Convert.ToInt32(GetCtlAttr(AnalyticalContent, ParentCtl, "Width", "", ""));
                int left1 = Convert.ToInt32(GetCtlAttr(AnalyticalContent, ParentCtl, "Left", "", ""));
                int width2 = Convert.ToInt32(GetCtlAttr(AnalyticalContent, SonCtl, "Width", "", ""));
                int left2 = Convert.ToInt32(GetCtlAttr(AnalyticalContent, SonCtl, "Left", "", ""));
                // The comparisons are strict. A parent at Top 100 with Height 500 spans 100 to
                // 600, and a child at Top 200 with Height 300 ends at 500, so it fits vertically.
                if ((top2 > top1) && (top2 + height2 < top1 + height1) && (left2 > left1) && (left2 + width2 < left1 + width1))
                {
                    rtnResult = "True";
                }
            }
            catch { }

            return rtnResult;
        }

        /// <summary>
        /// 查找文本所在行
        /// </summary>
        /// <param name="AnalyticalContent"></param>
        /// <param name="Text"></param>
        /// <param name="Seq"></param>
        /// <returns></returns>
        public string FindText(string AnalyticalContent, string Text, int Seq)
        {
            // The lines are split on '\n' only, so each line keeps its trailing '\r'.
            string[] texts = AnalyticalContent.Split(new char[] { '\n' });
            string AnaCont = "";
            if (Seq == 0)
            {
                AnaCont = AnalyticalContent;
            }
            else
            {
                // Seq is 1-based: with 5 lines, Seq 5 is the last line.
                if (Seq <= texts.Count())
                {
                    AnaCont = texts[Seq - 1];
                }
                else
                {
                    // An out-of-range Seq makes this message the text, and the Text check below
                    // runs against it.
                    AnaCont = Seq.ToString() + "行不存在";
                }
            }
            if (!string.IsNullOrEmpty(Text))
            {
                // With a Text given, the result is "True" or "False": a case-sensitive containment
                // test with all spaces removed from both sides.
                AnaCont = (AnaCont.Replace(" ", "").Contains(Text.Replace(" ", ""))).ToString();
            }
            else
            {
                // Without a Text, the chosen text comes back with spaces, CR, LF and NUL
                // characters removed.
                AnaCont = AnaCont.Replace(" ", "").Replace("\r", "").Replace("\n", "").Replace("\0", "");
            }

            return AnaCont;
        }
        /// <summary>
        /// 获取控件父控件名
        /// </summary>
        /// <param name="AnalyticalContent"></param>
        /// <param name="Ctl"></param>
        /// <returns></returns>
        public string GetParentCtl(string AnalyticalContent, string Ctl)
        {
            string FileContent = AnalyticalContent;
            int index = FileContent.IndexOf(Ctl, StringComparison.OrdinalIgnoreCase);
            if (index == -1)
            {
                return "未定义控件" + Ctl.Replace("  ", " ").Replace("Begin VB.", "").Trim();
            }
            else
            {
                // Only the text before the first mention of the control is searched for an
                // enclosing block.
                FileContent = FileContent.Substring(0, index);
                int beginIndex = -1;
                int endIndex = -1;
                // Closed Begin...End blocks before the control are removed one by one, from the
                // last, until the nearest open Begin is found or no Begin is left.
                do
                {
                    if (beginIndex != -1 && endIndex != -1)
                    {
                        FileContent = FileContent.Remove(beginIndex, FileContent.Substring(beginIndex).IndexOf("END\r\n", StringComparison.OrdinalIgnoreCase) + "END\r\n".Length);
                    }
                    beginIndex = FileContent.LastIndexOf("BEGIN VB.", StringComparison.OrdinalIgnoreCase);
                    endIndex = FileContent.LastIndexOf("END\r\n", StringComparison.OrdinalIgnoreCase);
                }
                while (beginIndex != -1 && beginIndex < endIndex);

                // A Begin left after the loop is still open, so it encloses the control; the name
                // is the rest of that line after "Begin VB.", such as "Frame Frame1".
                if (beginIndex != -1)
                {
                    FileContent = FileContent.Substring(beginIndex).Replace("Begin VB.", "");
                    return FileContent.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();

                }
                else { return "未找到父控件"; }
            }
        }
        #endregion

        #region 解析文本文件
        public string FileCompare(string AnalyticalContent, string ComparefileContent, string MatchType)
        {
            // Spaces are removed from both texts before comparing, and the result is "True" or
            // "False" as a string.
            AnalyticalContent = AnalyticalContent.Replace(" ", "");
            ComparefileContent = ComparefileContent.Replace(" ", "");
            string Rsult = "False";
            switch (MatchType)
            {
                // MatchType "97" compares after uppercasing both texts; any other value compares
                // exactly.
                case "97":
                    //忽略大小字母比较
                    Rsult = AnalyticalContent.ToUpper().Equals(ComparefileContent.ToUpper()).ToString();
                    break;
                default:
                    Rsult = AnalyticalContent.Equals(ComparefileContent).ToString();
                    break;
            }
            return Rsult;
        }
        #endregion

    }
}
