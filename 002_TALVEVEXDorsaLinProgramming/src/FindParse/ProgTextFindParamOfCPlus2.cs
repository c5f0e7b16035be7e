using System.Collections.Generic;
using TALVEVEX.DorsaLin.Programming.CommonParse;

namespace TALVEVEX.DorsaLin.Programming.FindParse
{
    /// <summary>
    /// C++获取考生作答：先把C++写法换成C写法，再按C格式化。
    /// </summary>
    public class ProgTextFindParamOfCPlus2 : ProgTextFindParamOfC
    {
        public override string FormatKsAnswerBySubject(string ksAnswerText)
        {
            // ReplaceSpecialChar pads its replacements with spaces, so the spacing is normalised again.
            var dicDoubleMark = new Dictionary<string, string>();
            var dicSingleMark = new Dictionary<string, string>();
            string strResult = HandleFormat.HandleStringFormat(ReplaceSpecialChar(ksAnswerText), ref dicDoubleMark, ref dicSingleMark, 0);
            strResult = HandleFormat.RecoveryJavaAndCAndCPlusStringFormat(strResult, dicDoubleMark, dicSingleMark);
            return base.FormatKsAnswerBySubject(strResult);
        }
    }
}
