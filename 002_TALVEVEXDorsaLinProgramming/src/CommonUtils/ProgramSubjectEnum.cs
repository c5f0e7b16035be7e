/*
 * Numbers the judged program languages: C is 0, and CPlus2, Java, VB and Web follow in order.
 */
namespace TALVEVEX.DorsaLin.Programming.CommonUtils
{
    /// <summary>
    /// 判断的语言类型 0：C；1：C++；2：Java；3：VB；4：网页；
    /// </summary>
    public enum ProgramSubjectEnum
    {
        C = 0,
        CPlus2,
        Java,
        VB,
        Web
    }
}
