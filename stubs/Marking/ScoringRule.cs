// Stand-in for the scoring framework's rules (TALVEVEX.DorsaLin.ScoringRule).
using System.Linq;
using SYNETOR.QB.FileOperationItem.Mark;
using TALVEVEX.DorsaLin.DorsaLinRule;
using TALVEVEX.DorsaLin.DorsaLinRule.BaseClass;

namespace TALVEVEX.DorsaLin.ScoringRule
{
    public interface IScoringRule
    {
        IFindParseParam FindParseParam { get; }
        StdAnswerBase StdAnswer { get; }
        bool IsMatch(string ksAnswerText);
    }

    /// <summary>
    /// 简单规则：考生作答按 SrOperator 与标准答案（列表时任一项）比较。
    /// </summary>
    public class WordSimpleScoringRule : IScoringRule
    {
        public IFindParseParam FindParseParam { get; set; }
        public MarkOperator SrOperator { get; set; }
        public StdAnswerBase StdAnswer { get; set; }

        public bool IsMatch(string ksAnswerText)
        {
            string ks = ksAnswerText ?? "";
            var stds = StdAnswer == null ? new string[0] : StdAnswer.GetStdAnswerTexts().Select(s => s ?? "");
            switch (SrOperator)
            {
                case MarkOperator.NotEqual: return !stds.Contains(ks);
                case MarkOperator.Contain: return stds.Any(s => ks.Contains(s));
                default: return stds.Contains(ks);
            }
        }
    }
}
