using System;
using System.Xml;
using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.DorsaLinRule;
using TALVEVEX.DorsaLin.DorsaLinRule.BaseClass;
using TALVEVEX.DorsaLin.DorsaLinRule.StdAnswer;
using TALVEVEX.DorsaLin.DorsaLinRule.XmlParse;
using TALVEVEX.DorsaLin.ScoringRule;
using System.Collections.Generic;
using System.Linq;
using SYNETOR.QB.FileOperationItem.Mark;

namespace TALVEVEX.DorsaLin.Programming.XmlParseOfProg
{
    /// <summary>
    /// 程序设计评分，解析程序设计评分XML的基类
    /// </summary>
    public abstract class ParseScoringRuleOfProgram : ParseScoringRuleBase
    {
        /// <summary>
        /// 构建评分规则
        /// </summary>
        /// <param name="xe">评分规则XML元素</param>
        /// <returns>评分规则</returns>
        protected override IScoringRule buildSocringRule(XmlElement xe)
        {
            // Every program rule is built as a WordSimpleScoringRule; only the search parameter
            // type changes between subclasses.
            WordSimpleScoringRule scoringRule = new WordSimpleScoringRule();

            // Children are taken in document order, so if an element name appears twice the later
            // one overwrites the earlier.
            foreach (XmlNode xn in xe.ChildNodes)
            {
                var xle = xn as XmlElement;
                if (xle == null)
                    continue;

                if (xn.Name.Equals(XmlScoringResource.FindParams, StringComparison.OrdinalIgnoreCase))
                {
                    // Each subclass supplies its own ParseFindParam, which is what makes the
                    // search parameters specific to a language or check.
                    scoringRule.FindParseParam = ParseFindParam(xle);
                }
                else if (xn.Name.Equals(XmlScoringResource.OperatorParam, StringComparison.OrdinalIgnoreCase))
                {
                    scoringRule.SrOperator = ParseSrOperator(xle);
                }
                else if (xn.Name.Equals(XmlScoringResource.StdAnswer, StringComparison.OrdinalIgnoreCase))
                {
                    //扩展的答案Type类型，默认0:单个Value类型的答案对象OfficeStdAnswer，1：多个Value类型的答案对象StringListStdAnswer
                    string ansType = xle.GetAttribute(XmlScoringResource.AnsType);
                    // A missing or empty AnsType is treated as "0", giving a single-text answer.
                    if (string.IsNullOrEmpty(ansType) || "0".Equals(ansType))
                    {
                        scoringRule.StdAnswer = ParseStdAnswer(xle);
                    }
                    else if ("1".Equals(ansType))
                    {
                        // Any AnsType other than empty, "0" or "1" is ignored, and StdAnswer is
                        // left unset.
                        scoringRule.StdAnswer = ParseStdAnswerList(xle);
                    }
                }
            }

            return scoringRule;
        }

        /// <summary>
        /// 解析标准答案
        /// </summary>
        /// <param name="xes">XML元素集合</param>
        /// <returns>标准答案</returns>
        protected override OfficeStdAnswer ParseStdAnswer(XmlElement xes)
        {
            var stdAns = new OfficeStdAnswer();
            foreach (XmlNode xn in xes.ChildNodes)
            {
                var xle = xn as XmlElement;
                if (xle == null)
                    continue;

                if (xn.Name.Equals(XmlScoringResource.Value, StringComparison.OrdinalIgnoreCase))
                {
                    // With several Value elements, only the last one is kept.
                    stdAns.StdAnswerText = xn.InnerText;
                }
                else if (xn.Name.Equals(XmlScoringResource.ValueDesc, StringComparison.OrdinalIgnoreCase))
                {
                    stdAns.StdAnswerValueDesc = xn.InnerText;
                }
            }

            return stdAns;
        }

        /// <summary>
        /// 解析标准答案
        /// </summary>
        /// <param name="xes">XML元素集合</param>
        /// <returns>标准答案</returns>
        protected override StringListStdAnswer ParseStdAnswerList(XmlElement xes)
        {
            var stdAns = new StringListStdAnswer();
            var stdAnswerLst = new List<string>();
            foreach (XmlNode xn in xes.ChildNodes)
            {
                var xle = xn as XmlElement;
                if (xle == null)
                    continue;

                if (xn.Name.Equals(XmlScoringResource.Value, StringComparison.OrdinalIgnoreCase))
                {
                    //判断Value是否替换模板(ValType为1时替换模板)
                    if (xn.Attributes["ValType"] != null && xn.Attributes["ValType"].InnerText == "1")
                    {
                        // ValType "1" switches to the bracket-list expansion in FormatExpVBOfTemp
                        // in place of the increment template.
                        stdAnswerLst.AddRange(FormatExpVBOfTemp(xn.InnerText));
                    }
                    else
                    {
                        List<string> lstSring = FormatExpOfTemp(xn.InnerText);
                        if (lstSring.Count == 0)
                        {
                            // Text with no usable #{...}! template is kept exactly as written, as
                            // a single accepted answer.
                            stdAnswerLst.Add(xn.InnerText);
                        }
                        else
                        {
                            // The template is expanded a second time here, and the result matches
                            // lstSring.
                            stdAnswerLst.AddRange(FormatExpOfTemp(xn.InnerText));
                        }
                    }
                }
                else if (xn.Name.Equals(XmlScoringResource.ValueDesc, StringComparison.OrdinalIgnoreCase))
                {
                    stdAns.StdAnswerValueDesc = xn.InnerText;
                }
            }
            // Values are collected across every Value element, so several Value elements add up to
            // one answer list.
            stdAns.StdAnswerLst = stdAnswerLst;
            return stdAns;
        }

        /// <summary>
        /// 标准答案里面存储的一些规律的数据，如变量的自增、自减等
        /// </summary>
        /// <param name="strTemExp">转换模板</param>
        /// <returns>转换后的字符串</returns>
        private List<string> FormatExpOfTemp(string strTemExp)
        {
            // This string is used only for its length of 8: any input shorter than the smallest
            // complete template is returned with no variants.
            string strTemplate = "#{+i~1}!";
            List<string> strLstResult = new List<string>();                //return list
            //判断转换模板是否合格
            if (string.IsNullOrEmpty(strTemExp) || strTemExp.Length < strTemplate.Length)
            {
                return strLstResult;
            }

            string strPrefixFlag = "#{";
            string strSuffixFlag = "}!";
            string strAutoFlag = "~";   //声明变量的结束符号。他将变量的声明结束符号和替换符号分开

            // Only the first template in the text is expanded; any later #{...}! is left in the
            // prefix or suffix as plain text.
            int istrTemExpBegin = strTemExp.IndexOf(strPrefixFlag);
            int istrTemExpEnd = strTemExp.IndexOf(strSuffixFlag);
            if (istrTemExpBegin >= 0 && istrTemExpEnd > istrTemExpBegin)
            {
                //查找自增替换公式
                string strTemFormat = strTemExp.Substring(istrTemExpBegin + strPrefixFlag.Length, istrTemExpEnd - istrTemExpBegin - strPrefixFlag.Length);
                string strPrefix = strTemExp.Substring(0, istrTemExpBegin);  //前缀
                string strSuffix = strTemExp.Substring(istrTemExpEnd + strSuffixFlag.Length);  //后缀

                //定义变量和步长
                // An empty "#{}!" has no head and, like a "+" or "-" format with no "~", gives no variants.
                string strHeadOfParam = strTemFormat.Length > 0 ? strTemFormat.Substring(0, 1) : "";
                if (("+".Equals(strHeadOfParam) || "-".Equals(strHeadOfParam)) && strTemFormat.Contains(strAutoFlag))
                {
                    int autoFlagIndex = strTemFormat.IndexOf(strAutoFlag);
                    string strCount = strTemFormat.Substring(autoFlagIndex + strAutoFlag.Length);  //替换公式自增速度
                    string strVar = strTemFormat.Substring(1, autoFlagIndex - 1);                //替换公式中的自增变量
                    if ("+".Equals(strHeadOfParam))
                    {
                        strLstResult = cppAutoAdd(strVar, strCount, strPrefix, strSuffix);
                    }
                    else
                    {
                        strLstResult = cppAutoSub(strVar, strCount, strPrefix, strSuffix);
                    }
                }
                else if ("E".Equals(strHeadOfParam))
                {
                }
            }
            return strLstResult;
        }

        /// <summary>
        /// 标准答案规律数据，如|\ddd,sss\|等数据，查找的数据中包含多个数据
        /// </summary>
        /// <param name="strTemExp">转换模板</param>
        /// <returns>转换后的字符串</returns>
        private List<string> FormatExpVBOfTemp(string strTemExp)
        {
            // For example, "x=|\1,2\|;" expands to "x=1;" and "x=2;".
            List<string> strLstResult = new List<string>();                //return list

            int istrTemExpBegin = -1;
            int istrTemExpEnd = -1;

            // 多个数据用","分割，并用特殊符号标示范围，可使用"|\"、"{"、"["。
            string strVBMutilFormat_Bracket = "|\\";
            string strVBMutilFormat_BracketEnd = "\\|";
            string strAutoReplaceFlag = "#";

            //从不同的字符判断，查找不同类型的替换数据
            for (int replaceIndex = 1; replaceIndex < 4; replaceIndex++)
            {
                if (replaceIndex == 2)
                {
                    strVBMutilFormat_Bracket = "{";
                    strVBMutilFormat_BracketEnd = "}";
                }
                if (replaceIndex == 3)
                {
                    strVBMutilFormat_Bracket = "[";
                    strVBMutilFormat_BracketEnd = "]";
                }
                istrTemExpBegin = strTemExp.IndexOf(strVBMutilFormat_Bracket);
                istrTemExpEnd = strTemExp.IndexOf(strVBMutilFormat_BracketEnd);
                if (istrTemExpBegin != -1 && istrTemExpEnd != -1)
                {
                    break;
                }
            }
            // When the end marker comes before the start marker, the text gives no variants. It is
            // not returned as written.
            if (istrTemExpBegin >= 0 && istrTemExpEnd > istrTemExpBegin)
            {
                                //从开始标记到结束标记
                string strTemFormat = strTemExp.Substring(istrTemExpBegin + strVBMutilFormat_Bracket.Length, istrTemExpEnd - istrTemExpBegin - strVBMutilFormat_Bracket.Length);
                string strPrefix = strTemExp.Substring(0, istrTemExpBegin);
                string strSuffix = strTemExp.Substring(istrTemExpEnd + strVBMutilFormat_BracketEnd.Length);

                // Empty items are dropped, so "|\a,,b\|" gives two variants, not three.
                string[] arrforFormat = strTemFormat.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                for (int iforFormat = 0; iforFormat < arrforFormat.Count(); iforFormat++)
                {
                    // Every "#" is removed from each item before it is joined to the prefix and
                    // suffix.
                    string strForMat = strPrefix + arrforFormat[iforFormat].Replace(strAutoReplaceFlag, "") + strSuffix;
                    //为防止有"@|\|DSAF|\|数组嵌套，增加判断，如果里面还有其它标记继续递归，
                    //如果没有就再旁边拼接相关子集。
                    if (strForMat.IndexOf("|\\") != -1 && strForMat.IndexOf("\\|") != -1 
                        || strForMat.IndexOf("{") != -1 && strForMat.IndexOf("}") != -1
                        || strForMat.IndexOf("[") != -1 && strForMat.IndexOf("]") != -1)
                    {
                        strLstResult.AddRange(FormatExpVBOfTemp(strForMat));
                    }
                    else
                    {
                        strLstResult.Add(strPrefix + arrforFormat[iforFormat].Replace(strAutoReplaceFlag, "") + strSuffix);
                    }
                }
            }
            return strLstResult;
        }

        /// <summary>
        /// 自动加，指定变量名和自增次数
        /// </summary>
        /// <param name="strVar">变量名</param>
        /// <param name="strCount">自增次数</param>
        private List<string> cppAutoAdd(string strVar, string strCount, string prefix, string suffix)
        {
            List<string> strLstResult = new List<string>();

            //若等于1
            if ("1".Equals(strCount))
            {
                // The prefix and suffix are joined directly to the variant with no spaces added,
                // so matching depends on how the exam text is spaced.
                strLstResult.Add(prefix + strVar + "++" + suffix);
                strLstResult.Add(prefix + "++" + strVar + suffix);
            }
            strLstResult.Add(prefix + strVar + "+=" + strCount + suffix);
            strLstResult.Add(prefix + strVar + "=" + strVar + "+" + strCount + suffix);
            strLstResult.Add(prefix + strVar + "=" + strCount + "+" + strVar + suffix);

            return strLstResult;
        }

        /// <summary>
        /// 自动减，指定变量名和自增次数
        /// </summary>
        /// <param name="strVar">变量名</param>
        /// <param name="strCount">自增次数</param>
        private List<string> cppAutoSub(string strVar, string strCount, string prefix, string suffix)
        {
            List<string> strLstResult = new List<string>();

            //若等于1
            if ("1".Equals(strCount))
            {
                strLstResult.Add(prefix + strVar + "--" + suffix);
                strLstResult.Add(prefix + "--" + strVar + suffix);
            }
            strLstResult.Add(prefix + strVar + "-=" + strCount + suffix);
            strLstResult.Add(prefix + strVar + "=" + strVar + "-" + strCount + suffix);
            strLstResult.Add(prefix + strVar + "=-" + strCount + "+" + strVar + suffix);
            return strLstResult;
        }
    }
}
