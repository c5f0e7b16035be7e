// Stand-in for the scoring framework's question model (TALVEVEX.DorsaLin.Welsavio12Quest): a quest scores a candidate's folder.
using System;
using System.Collections.Generic;
using System.IO;
using TALVEVEX.DorsaLin.DorsaLinRule.KsAnswer;
using TALVEVEX.DorsaLin.ScoringRule;

namespace TALVEVEX.DorsaLin.Welsavio12Quest
{
    public interface IScorePointDefine
    {
        IScoringRule ScoringRule { get; }
    }

    public class ScorePointDefineOfMsOffice : IScorePointDefine
    {
        public IScoringRule ScoringRule { get; set; }
    }

    public class ScorePointGroup
    {
        /// <summary>考生文件（相对考生文件夹）</summary>
        public string FileName { get; set; }
        public string DetermineFile { get; set; }
        public int QuestType { get; set; }
        public int ParseType { get; set; }
        public List<IScorePointDefine> ScorePointDefineLst { get; set; }
    }

    public class ScorePointResult
    {
        public IScorePointDefine ScorePoint { get; set; }
        public string KsAnswerText { get; set; }
        public bool Passed { get; set; }
        public string Description { get; set; }
    }

    public class Quest
    {
        public string QuestCode { get; set; }
        public string SubjectType { get; set; }
        public List<ScorePointGroup> SpGroupLst { get; set; }

        /// <summary>
        /// 评分：每个得分点从考生文件（考生文件夹 + FileName）取出考生作答，按规则与标准答案比较。
        /// 取作答时出错的得分点不得分，错误信息作为说明。
        /// </summary>
        public virtual List<ScorePointResult> Score(string candidateFolder, string scoringResourcePath)
        {
            var results = new List<ScorePointResult>();
            foreach (ScorePointGroup group in SpGroupLst ?? new List<ScorePointGroup>())
            {
                string file = Path.Combine(candidateFolder, group.FileName ?? "");
                foreach (IScorePointDefine sp in group.ScorePointDefineLst ?? new List<IScorePointDefine>())
                {
                    var result = new ScorePointResult { ScorePoint = sp };
                    try
                    {
                        IKsAnswer ks = sp.ScoringRule.FindParseParam.GetKsAnswer(file, scoringResourcePath);
                        if (ks == null)
                        {
                            result.Description = "未取得考生作答";
                        }
                        else
                        {
                            result.KsAnswerText = ks.KsAnswerTxt;
                            result.Passed = sp.ScoringRule.IsMatch(ks.KsAnswerTxt);
                            result.Description = "考生作答'" + ks.KsAnswerTxt + "'" + (result.Passed ? "符合" : "不符合") + "标准答案'"
                                + (sp.ScoringRule.StdAnswer == null ? "" : string.Join("'|'", sp.ScoringRule.StdAnswer.GetStdAnswerTexts())) + "'"
                                + (result.Passed ? "" : " " + ks.ErrInfo + " " + ks.KsAnswerDescription).TrimEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        result.Description = ex.Message;
                    }
                    results.Add(result);
                }
            }
            return results;
        }
    }
}
