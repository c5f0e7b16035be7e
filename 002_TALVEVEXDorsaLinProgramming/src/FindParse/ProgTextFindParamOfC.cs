/*
 * Turns a candidate's C source file into a normalised answer string. GetKsAnswer first rewrites
 * every line carrying the found marker to one fixed form. It then hands the joined text to
 * ProgPublicParser.AnalyticalPrograming with BeginFlag, EndFlag and SeqOfFind, and passes the
 * extracted text through FormatKsAnswerBySubject. That formatting sets literals aside with
 * HandleFormat, squeezes spaces, trims zeros in decimals, collapses all-zero tokens and restores
 * the literals, so answers that differ only in spacing or such zeros compare equal.
 * ReplaceSpecialChar rewrites C++ endl, cout and NULL forms with same-length text, using
 * GetLeftRight to see the characters beside each match.
 */
using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.Log;
using TALVEVEX.DorsaLin.DorsaLinRule.KsAnswer;
using TALVEVEX.DorsaLin.Programming.CommonParse;
using System;
using System.Collections.Generic;
using System.Linq;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;

namespace TALVEVEX.DorsaLin.Programming.FindParse
{
    /// <summary>
    /// C语言获取考生作答。
    /// </summary>
    public class ProgTextFindParamOfC : AbstractProgTextFindParamBase
    {
        #region 字段。

        /// <summary>
        /// 记录接口。
        /// </summary>
        private ILogger log = LoggerClient.GetLogger("ProgTextFindParamOfC");

        #endregion

        #region 实现获取考生作答。

        /// <summary>
        /// 获取考生作答。
        /// </summary>
        /// <param name="obj">获取的目标的结果文件.</param>
        /// <param name="scoringResourcePath">评分资源路径</param>
        /// <returns>获取的考生作答</returns>
        public override IKsAnswer GetKsAnswer(object obj, string scoringResourcePath)
        {
            // A null or non-string argument is logged and gives null.
            if (obj == null || (obj as string) == null)
            {
                log.Fatal("传入的考生作答为空。程序返回");
                return null;
            }

            string curSrcFile = obj.ToString();
            string srcFile = "";
            //6.2--- 去掉注释部分。
            try
            {
                // The file is read and its marker lines are normalised. An
                // IllegalMarkParamException from this step is rethrown under the label
                // ProgTextScoringFindParam with the same message.
                srcFile = TrimProgramComment(curSrcFile);
            }
            catch (IllegalMarkParamException ilEx)
            {
                throw new IllegalMarkParamException("ProgTextScoringFindParam", ilEx.Msg);
            }

            //6.3--- 构造去掉注释后的解析程序.
            ProgPublicParser progParser = new ProgPublicParser();

            // The parser receives the normalised file text, not the file path.
            string ksAnswer = progParser.AnalyticalPrograming(srcFile, BeginFlag, EndFlag, SeqOfFind);
            KsAnswerOfString ksAnw = new KsAnswerOfString();
            ksAnw.KsAnswerTxt = FormatKsAnswerBySubject(ksAnswer);

            return ksAnw;
        }

        /// <summary>
        /// 实现格式化考生作答（可由子类覆写，实现不同的学科的格式化考生作答）。
        /// 此处主要实现格式化C/C++/Java编程题的考生作答、
        ///                                   不同的学科对格式化的要求不同、
        ///                                   由子类覆写此方法处理。
        /// </summary>
        /// <param name="ksAnswerText">初步获取的考生作答</param>
        /// <returns></returns>
        public override string FormatKsAnswerBySubject(string ksAnswerText)
        {
            // Zeros in decimals are trimmed before whole all-zero tokens are collapsed. For
            // example, "00.500" becomes "0.5". String and char literals are set aside meanwhile.
            var dicDoubleMark = new Dictionary<string, string>();
            // Fresh dictionaries on each call keep Dictionary.Add from meeting keys left by an
            // earlier answer, since Seq is always 0 here.
            var dicSingleMark = new Dictionary<string, string>();
            string strResult = TrimContinueZero(HandleFormat.HandleStringFormat(ksAnswerText, ref dicDoubleMark, ref dicSingleMark, 0));
            strResult = IdentifierAllZero(strResult);

            // Restoring only after both zero passes leaves digits inside string and char literals
            // untouched, since those literals were keys during the passes.
            return HandleFormat.RecoveryJavaAndCAndCPlusStringFormat(strResult, dicDoubleMark, dicSingleMark);
        }

        /// <summary>
        /// 将程序中含found标记的行统一为标准标记行。
        /// </summary>
        private string TrimProgramComment(string targetFile)
        {
            //--- 查询文件内容。
            List<string> lstResult = ReadFileUtils.ReadFileStringList(targetFile);
            // Lines are rewritten in place in the list, and blank lines are skipped.
            for (int i = 0; i < lstResult.Count; i++)
            {
                string strTemp = lstResult.ElementAt(i);
                if (string.IsNullOrEmpty(strTemp))
                {
                    continue;
                }
                //----------------------C语言编程题-----------------
                if (strTemp.ToLower().IndexOf("*****found*****") != -1)
                {
                    lstResult[i] = "/**********found**********/";
                }
            }
            return String.Join("\r\n", lstResult.ToArray());
        }

        #region 代码优化前段。

        public string ReplaceSpecialChar(string inputString)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(inputString))
            {
                return inputString;
            }

            // A '\n' char literal becomes the "\n" string literal; both are four characters long.
            string resultOutput = inputString.Replace("'\\n'", "\"\\n\"");
            #region 替换C++关于endl的输出
            // std::endl and std::cout are replaced by text padded with spaces to the same nine
            // characters, so the length of the text and later positions in it do not shift.
            resultOutput = resultOutput.Replace("std::endl", "endl     ");
            resultOutput = resultOutput.Replace("std::cout", "cout     ");
            bool bRoute = true;
            string postStr, nextStr;
            int nPos = 0;
            string searchKey = "endl";

            while (bRoute)
            {
                int nResult = resultOutput.IndexOf(searchKey, nPos);
                if (nResult != -1)
                {
                    //获取左侧和右侧的字符....
                    GetLeftRight(resultOutput, searchKey, nResult, out postStr, out nextStr);
                    // endl is replaced only when neither neighbour is a letter or digit by
                    // StringUtils. In "endline" it stays, while in "<< endl;" it becomes the
                    // four-character string literal "\n" with its quotes.
                    if (!StringUtils.IsAlpha(postStr) && !StringUtils.IsNumberic(postStr) && !StringUtils.IsAlpha(nextStr) && !StringUtils.IsNumberic(nextStr))
                    {
                        resultOutput = resultOutput.Substring(0, nResult) + "\"\\n\"" + resultOutput.Substring(nResult + searchKey.Length);
                    }
                    // The replacement has the same four characters as "endl", so moving to nResult
                    // + 4 lands just after the match whether or not it was replaced.
                    nPos = nResult + searchKey.Length;
                }
                else
                {
                    bRoute = false;
                }
            }

            // The four-character '\0' literal, and below each stand-alone NULL, become "0" padded
            // to four characters, again keeping lengths.
            resultOutput = resultOutput.Replace("'\\0'", "0   ");
            nPos = 0;
            searchKey = "NULL";
            bRoute = true;
            while (bRoute)
            {
                int nResult = resultOutput.IndexOf(searchKey, nPos);
                if (nResult != -1)
                {
                    //获取左侧和右侧的字符....
                    GetLeftRight(resultOutput, searchKey, nResult, out postStr, out nextStr);
                    if (!StringUtils.IsAlpha(postStr) && !StringUtils.IsNumberic(postStr) && !StringUtils.IsAlpha(nextStr) && !StringUtils.IsNumberic(nextStr))
                    {
                        resultOutput = resultOutput.Substring(0, nResult) + "0   " + resultOutput.Substring(nResult + searchKey.Length);
                    }
                    nPos = nResult + searchKey.Length;
                }
                else
                {
                    bRoute = false;
                }
            }
            #endregion
            return resultOutput;
        }

        private void GetLeftRight(string strResult, string findKey, int nPos, out string pref, out string suff)
        {
            // At the start of the string pref is empty, and at the end suff is empty, so callers
            // never index outside the string.
            if (nPos > 0)
            {
                pref = strResult.Substring(nPos - 1, 1);
            }
            else
            {
                pref = "";
            }
            if (nPos + findKey.Length < strResult.Length)
            {
                suff = strResult.Substring(nPos + findKey.Length, 1);
            }
            else
            {
                suff = "";
            }
        }

        /// <summary>
        /// 去掉连续的，且没用的0
        /// </summary>
        /// <param name="srcStr"></param>
        /// <returns></returns>
        public string TrimContinueZero(string srcStr)
        {
            string outputCode = string.Empty;
            #region 去掉连续且没用的0
            string findStr = ".";
            int nPos = 0;
            int intPartStart;
            string charBefore, tempStr;
            string resultStr = "";
            string strAfterTemp;
            string resultCode = srcStr;
            tempStr = srcStr;
            // Only the first '.' decides the early exits: if there is none, there is nothing to
            // trim, and if a letter touches it, the whole string is returned unchanged.
            nPos = srcStr.IndexOf(findStr, nPos);
            if (nPos == -1)   //没有找到
            {
                return resultCode;
            }

            string prechar, nextchar;
            GetLeftRight(srcStr, findStr, nPos, out prechar, out nextchar);
            if (StringUtils.IsAlpha(prechar) || StringUtils.IsAlpha(nextchar))  //确保.在数值中...
            {
                return srcStr;
            }

            while (tempStr.Length > 0)
            {
                // Each pass handles the next '.' in the text still to be scanned and appends
                // everything up to it to resultStr.
                nPos = tempStr.IndexOf(findStr);
                if (nPos == -1)
                {
                    resultStr = resultStr + tempStr;
                    tempStr = "";
                    continue;
                }

                bool bRoute = true;
                if (nPos > 0)
                {
                    intPartStart = nPos;
                    strAfterTemp = "";
                    // Walks left over the digits before the '.', building the integer part. A
                    // letter or '_' before those digits means they belong to an identifier, which
                    // stops the rewrite.
                    while (bRoute && intPartStart > 0)
                    {
                        charBefore = tempStr.Substring(intPartStart - 1, 1);
                        if (StringUtils.IsAlpha(charBefore) || charBefore.Equals("_"))  //一定要在数字前无字母...
                        {
                            bRoute = false;
                        }

                        if (!StringUtils.IsNumberic(charBefore))
                        {
                            break;
                        }

                        strAfterTemp = charBefore + strAfterTemp;
                        intPartStart--;
                    }
                    // An integer part made only of zeros, or an empty one, becomes a single "0",
                    // so "x=.5" is written as "x=0.5".
                    if (new string('0', strAfterTemp.Length).Equals(strAfterTemp))
                    {
                        strAfterTemp = "0";                    //只保留一个0.
                    }

                    if (!bRoute)   //是字母分割，因此直接删除
                    {
                        // The text up to and including the '.' is copied unchanged, and scanning
                        // resumes after it. The digits that follow are then not trimmed either, so
                        // "v2.10" stays as it is.
                        resultStr = resultStr + tempStr.Substring(0, nPos + 1);
                        tempStr = tempStr.Substring(nPos + 1);
                        continue;
                    }

                    #region 确保字符串之后的0也会被连带去掉
                    resultStr = resultStr + tempStr.Substring(0, intPartStart) + strAfterTemp + ".";

                    tempStr = tempStr.Substring(nPos + 1);
                    strAfterTemp = "";
                    nPos = 0;
                    // Collects the fraction digits that follow the '.'.
                    while (nPos < tempStr.Length && StringUtils.IsNumberic(tempStr.Substring(nPos, 1)))
                    {
                        strAfterTemp = strAfterTemp + tempStr.Substring(nPos, 1);
                        nPos++;
                    }
                    // Drops trailing zeros from the fraction one at a time: "12.340" gives
                    // "12.34", and "1.0" gives "1." with the dot kept.
                    for (; strAfterTemp.Length > 0 && strAfterTemp.Substring(strAfterTemp.Length - 1, 1) == "0"; strAfterTemp = strAfterTemp.Substring(0, strAfterTemp.Length - 1))
                    {

                    }
                    resultStr = resultStr + strAfterTemp;
                    // Scanning resumes at the first character after the fraction digits.
                    tempStr = tempStr.Substring(nPos);
                    #endregion
                }
                else
                {
                    // A '.' at index 0 is kept as it is, and the scan goes on after it.
                    resultStr = resultStr + ".";
                    tempStr = tempStr.Substring(1);
                }
            }

            resultCode = resultStr;
            #endregion

            outputCode = resultCode;
            return outputCode;
        }

        /// <summary>
        /// 将数字前面连续的0丢弃掉.
        /// </summary>
        /// <param name="srcStr">传入的需要转换的字符串</param>
        /// <returns>转换后的结果</returns>
        private string IdentifierAllZero(string srcStr)
        {
            string outputCode = string.Empty;
            #region 识别连续0的字符
            string curChar;
            string tempStr;
            string resultStr;
            int nLen = 0;
            tempStr = srcStr;
            resultStr = "";
            nLen = 0;
            string tokenStr = string.Empty;
            while (tempStr.Length > 0)
            {
                curChar = tempStr.Substring(0, 1);
                // Characters other than letters, '_' and digits are copied one by one.
                if (!StringUtils.IsAlpha(curChar) && !curChar.Equals("_") && !StringUtils.IsNumberic(curChar))  //非字母开头
                {
                    resultStr += curChar;
                    tempStr = tempStr.Substring(1);
                    continue;
                }

                tokenStr = "";
                // Collects one token of letters, '_' and digits. nLen counts its length and
                // indexes the next character, and the loop breaks at the end of the text.
                while ((StringUtils.IsAlpha(curChar) || curChar.Equals("_")) || StringUtils.IsNumberic(curChar))
                {
                    tokenStr += curChar;
                    nLen++;
                    if (nLen < tempStr.Length)
                    {
                        curChar = tempStr.Substring(nLen, 1);
                    }
                    else
                    {
                        break;
                    }
                }

                // Only a token made wholly of zeros becomes "0", so "000" gives "0". "100" and
                // "x00" stay unchanged because digits inside an identifier belong to its token.
                if (new string('0', tokenStr.Length).Equals(tokenStr))
                {
                    tokenStr = "0";                    //只保留一个0.
                }
                resultStr += tokenStr;
                // The token is cut from the text still to be scanned, and nLen is reset for the
                // next token.
                tempStr = tempStr.Substring(nLen);
                nLen = 0;
            }
            #endregion

            outputCode = resultStr;
            return outputCode;
        }
        #endregion
        #endregion
    }
}
