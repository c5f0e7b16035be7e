/*
 * Holds constants shared across the programming-question scoring code, plus a few static helpers.
 * The compare-type constants select the branch in ProgOutputScoringFindParam.GetKsAnswer, and
 * StrDoubleMark and StrSingleMark are the wrappers HandleFormat puts around literal keys. The
 * helpers check whether text parses as a number, append values to a comma-separated builder, and
 * strip its last comma. They also check that a file exists and has an allowed extension, either
 * throwing IllegalMarkParamException or returning a message, and write property lists one per
 * line.
 */
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using TALVEVEX.DorsaLin.DorsaLinRule.Office;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TALVEVEX.DorsaLin.Programming.CommonUtils
{
    public class ProgrammingScoreUtils
    {
        #region 自定义常量与方法信息。
        /// <summary>
        /// 截取字符串的分隔符。
        /// </summary>
        public const string StringSplitConst = ",";
        
        /// <summary>
        /// 用途:在截取DOC对象时，由于一个片段内容只能一个XML对象，因为在调用nextData时，当所有Para片段结束后，
        /// 打上结束标记符：但是判断下一个Para内容段前也用了：@@##%进行判断。因此选取一个生僻的字符串：@#@##
        /// </summary>
        public const string StrMarkEndSplitConst = "@@##%";

        /// <summary>
        /// 用途:在截取DOC对象时，由于一个片段内容只能一个XML对象，因为在调用nextData时，当所有Para片段结束后，
        /// 打上结束标记符：但是判断下一个Para内容段前也用了：@@##%进行判断。因此选取一个生僻的字符串：@#@##
        /// </summary>
        public const string StrParaSplitConst = "@#@##";

        /// <summary>
        /// 用途：当在为截取后台数据时，用于传入的截取字符串中含有","，导致截取错误。
        ///      采用特殊替代数据的方式处理。方便下次传入参数时，系统自动识别传入的替代值。
        /// </summary>
        public const string StrReplaceConst = "@###@#";

        /// <summary>
        /// 用途：在JAVA语言中，由于字符串前后需要打上""，因此如果不做特殊处理，那么就会把""中间的字符串进行去空格处理。
        ///      并且 ""是成对出现的，采用成对标记，然后内部进行替代，最后处理完成再恢复处理。
        /// </summary>
        public const string StrDoubleMark = "@#&%!";

        /// <summary>
        /// 用途：在JAVA语言中，由于字符串前后需要打上''，因此如果不做特殊处理，那么就会把''中间的字符串进行去空格处理。
        ///      并且 ''是成对出现的，采用成对标记，然后内部进行替代，最后处理完成再恢复处理。
        /// </summary>
        public const string StrSingleMark = "!%$@#";

        /// <summary>
        /// 比较类型——比较文本输出
        /// </summary>
        public const int Compare_Type_Text = 0;

        /// <summary>
        /// 比较类型——比较文件大小
        /// </summary>
        public const int Compare_Type_FileSize = 1;

        /// <summary>
        /// 比较类型——读取文件内容
        /// </summary>
        public const int Compare_Type_ReadFileText = 2;

        /// <summary>
        /// 比较类型值--比较文本信息。
        /// </summary>
        public const int Compare_ValueType_Text = 0;

        /// <summary>
        /// 比较类型--比较数字。
        /// </summary>
        public const int Compare_ValueType_Numeric = 1;

        /// <summary>
        /// 文件比较模式转义字符串的比较。
        /// </summary>
        public const int Compare_ValueType_TextNoSpace = 2;
        #endregion

        #region 方法信息。

        /// <summary>
        /// 判断是否为数字。
        /// </summary>
        /// <param name="strSrc">需要判断的字符串数据</param>
        /// <returns>是数字返回,不是数字返回false.</returns>
        public static bool IsNumeric(string strSrc)
        {
            // Null or empty text is rejected before parsing. The parsed value is discarded, so
            // only whether parsing succeeds matters.
            if (string.IsNullOrEmpty(strSrc))
            {
                return false;
            }

            double no_use_val = 0.0;
            // double.TryParse uses the current culture and its default styles, so forms such as "
            // 12 " or "1e3" also count as numeric.
            if (double.TryParse(strSrc, out no_use_val))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 拼接字符串。
        /// </summary>
        public static void JoinToString(StringBuilder sb, object item)
        {
            // item must not be null. A numeric value is rounded to two decimals, so "3.14159"
            // gives "3.14,"; anything else is appended as text. Every call ends with
            // StringSplitConst, which RemoveLastSplitChar strips afterwards.
            if (IsNumeric(item.ToString()))
            {
                sb.Append(Math.Round(double.Parse(item.ToString()), 2).ToString() + StringSplitConst);
            }
            else
            {
                sb.Append(item.ToString() + StringSplitConst);
            }
        }

        /// <summary>
        /// 删除最后尾部的字符串。
        /// </summary>
        /// <param name="strSrc"></param>
        /// <returns>返回字符串</returns>
        public static string RemoveLastSplitChar(string strSrc)
        {
            // Null, empty or whitespace-only input comes back unchanged.
            if (string.IsNullOrWhiteSpace(strSrc))
            {
                return strSrc;
            }

            if (strSrc.EndsWith(StringSplitConst))
            {
                // Only one trailing comma is removed: "1,2," gives "1,2", and "1,," gives "1,".
                // Cutting one character works because StringSplitConst is one character long.
                return strSrc.Substring(0, (strSrc.Length - 1));
            }

            return strSrc;
        }

        /// <summary>
        /// 判断文件是否存在。
        /// </summary>
        /// <param name="file"></param>
        public static bool FileExist(System.IO.FileInfo file)
        {
            // A null file gives false.
            if (file != null && file.Exists)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 文件存在异常信息。
        /// </summary>
        /// <param name="fileinfo"></param>
        public static void HanleFileException(FileInfo fileinfo, List<string> fileExtension)
        {
            //--检查文件的合法性
            if (fileinfo == null || !fileinfo.Exists)
            {
                throw new IllegalMarkParamException("试题文件", "指定的试题文档路径不存在...");
            }

            //--判断文件扩展名是否合法:
            if (fileExtension.Count() != 0)
            {
                // Path.GetExtension keeps the leading dot, so list entries must include it, such
                // as ".c". Case is ignored through ToLower on both sides, and an empty list allows
                // any extension.
                string ExtensionName = Path.GetExtension(fileinfo.FullName);
                List<string> lstExtenName = fileExtension.Where(v => v.ToLower().Equals(ExtensionName.ToLower())).ToList();
                if (lstExtenName == null || lstExtenName.Count() == 0)
                {
                    throw new IllegalMarkParamException("试题文件", "指定的试题文档不是正规的文档...");
                }
            }
        }

        /// <summary>
        /// 处理非流程中的文件异常.
        /// </summary>
        /// <param name="fileinfo"></param>
        /// <param name="fileExtension"></param>
        public static string HanleFileExceptionWinTest(string fileinfo, List<string> fileExtension)
        {
            //--检查文件的合法性
            if (!File.Exists(fileinfo))
            {
                // This returns the message instead of throwing; an empty string means both checks
                // passed. File.Exists gives false for a null or empty path.
                return "试题文件, 指定的试题文档路径不存在...";
            }

            //--判断文件扩展名是否合法:
            if (fileExtension.Count() != 0)
            {
                // Extensions are matched as in HanleFileException.
                string ExtensionName = Path.GetExtension(fileinfo);
                List<string> lstExtenName = fileExtension.Where(v => v.ToLower().Equals(ExtensionName.ToLower())).ToList();
                if (lstExtenName == null || lstExtenName.Count() == 0)
                {
                    return ("试题文件, 指定的试题文档不是正规的文档...");
                }
            }
            return string.Empty;
        }

        public static string BuildOpvbInfo(List<OfficePropValueBase> lstResult)
        {
            StringBuilder sb = new StringBuilder();
            foreach (OfficePropValueBase oscr in lstResult)
            {
                // Each property becomes one line of the form "key = value(desc)".
                sb.AppendLine(oscr.PropKey + " = " + oscr.PropVal + "(" + oscr.PropValDesc + ")");
            }
            return sb.ToString();
        }

        //--能力展示系统调用
        public static string BuildOpvbInfo1(List<OfficePropValueBase> lstResult)
        {
            StringBuilder sb = new StringBuilder();
            foreach (OfficePropValueBase oscr in lstResult)
            {
                // Works like BuildOpvbInfo but leaves out the description.
                sb.AppendLine(oscr.PropKey + " = " + oscr.PropVal);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取常规文件的异常。
        /// </summary>
        /// <param name="fileinfo">文件信息</param>
        /// <param name="fileExtension">文件扩展名</param>
        public static void GetException(FileInfo fileinfo, List<string> fileExtension)
        {
            //--检查文件的合法性
            if (fileinfo == null || !fileinfo.Exists)
            {
                // Uses the same checks and messages as HanleFileException.
                throw new IllegalMarkParamException("试题文件", "指定的试题文档路径不存在...");
            }

            //--判断文件扩展名是否合法:
            if (fileExtension.Count() != 0)
            {
                string ExtensionName = Path.GetExtension(fileinfo.FullName);
                List<string> lstExtenName = fileExtension.Where(v => v.ToLower().Equals(ExtensionName.ToLower())).ToList();
                if (lstExtenName == null || lstExtenName.Count() == 0)
                {
                    throw new IllegalMarkParamException("试题文件", "指定的试题文档不是正规的文档...");
                }
            }
        }
        #endregion

    }
}
