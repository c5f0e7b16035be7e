namespace TALVEVEX.DorsaLin.Programming.FindParse
{
    /// <summary>
    /// C++获取考生作答：先把C++写法换成C写法，再按C格式化。
    /// </summary>
    public class ProgTextFindParamOfCPlus2 : ProgTextFindParamOfC
    {
        /// <summary>
        /// Order matters: the C++ replacements run first, so the C formatting also covers their
        /// output.
        /// </summary>
        public override string FormatKsAnswerBySubject(string ksAnswerText)
        {
            // ReplaceSpecialChar pads its replacements with spaces; the C formatting normalises the spacing again.
            return base.FormatKsAnswerBySubject(ReplaceSpecialChar(ksAnswerText));
        }
    }
}
