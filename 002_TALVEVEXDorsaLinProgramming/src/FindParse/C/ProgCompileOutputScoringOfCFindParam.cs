using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.DorsaLinRule.KsAnswer;

namespace TALVEVEX.DorsaLin.Programming.FindParse.C
{
    /// <summary>
    /// C编程题考生作答获取。
    /// </summary>
    public class ProgCompileOutputScoringOfCFindParam : ProgCompileScoringFindParam
    {
    }
}
