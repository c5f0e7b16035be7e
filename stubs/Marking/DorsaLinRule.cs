// Stand-in for the scoring framework's rule model (TALVEVEX.DorsaLin.DorsaLinRule.*): find parameters, answers, rule parsing.
using System;
using System.Collections.Generic;
using System.Xml;
using SYNETOR.QB.FileOperationItem.Mark;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.DorsaLinRule.BaseClass;
using TALVEVEX.DorsaLin.DorsaLinRule.KsAnswer;
using TALVEVEX.DorsaLin.DorsaLinRule.StdAnswer;
using TALVEVEX.DorsaLin.DorsaLinRule.XmlParse;
using TALVEVEX.DorsaLin.ScoringRule;

namespace TALVEVEX.DorsaLin.DorsaLinRule
{
    /// <summary>
    /// 查找参数：从考生文件中取出考生作答。
    /// </summary>
    public interface IFindParseParam
    {
        IKsAnswer GetKsAnswer(object obj, string scoringResourcePath);
        string GetFindParseParamToString();
    }

    /// <summary>
    /// 评分规则解析基类：PaseSrXml 把一个 MarkRuleGroup 元素交给子类的 buildSocringRule 构建规则。
    /// </summary>
    public abstract class ParseScoringRuleBase
    {
        public IScoringRule PaseSrXml(XmlElement xe)
        {
            return buildSocringRule(xe);
        }

        protected abstract IScoringRule buildSocringRule(XmlElement xe);
        protected abstract IFindParseParam ParseFindParam(XmlElement xe);
        protected abstract OfficeStdAnswer ParseStdAnswer(XmlElement xe);
        protected abstract StringListStdAnswer ParseStdAnswerList(XmlElement xe);

        /// <summary>
        /// 读取比较方式（Operator 属性，名称或数字；缺省为 Equal）。
        /// </summary>
        protected MarkOperator ParseSrOperator(XmlElement xe)
        {
            return SrOperatorParser.Parse(xe.GetAttribute(XmlScoringResource.Operator));
        }
    }
}

namespace TALVEVEX.DorsaLin.DorsaLinRule.XmlParse
{
    public static class SrOperatorParser
    {
        public static MarkOperator Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return MarkOperator.Equal;
            MarkOperator op;
            if (!Enum.TryParse(text.Trim(), true, out op) || !Enum.IsDefined(typeof(MarkOperator), op))
                throw new IllegalMarkParamException("OperatorParam", "不支持的比较方式'" + text + "'");
            return op;
        }
    }
}

namespace TALVEVEX.DorsaLin.DorsaLinRule.KsAnswer
{
    public interface IKsAnswer
    {
        string KsAnswerTxt { get; }
        string KsAnswerDescription { get; }
        string ErrInfo { get; }
    }

    public class KsAnswerOfString : IKsAnswer
    {
        public string KsAnswerTxt { get; set; }
        public string KsAnswerDescription { get; set; }
        public string ErrInfo { get; set; }
    }
}

namespace TALVEVEX.DorsaLin.DorsaLinRule.BaseClass
{
    /// <summary>
    /// 标准答案基类：一个或多个可接受的答案文本。
    /// </summary>
    public abstract class StdAnswerBase
    {
        public string StdAnswerValueDesc { get; set; }
        public abstract IList<string> GetStdAnswerTexts();
    }
}

namespace TALVEVEX.DorsaLin.DorsaLinRule.StdAnswer
{
    public class OfficeStdAnswer : StdAnswerBase
    {
        public string StdAnswerText { get; set; }
        public override IList<string> GetStdAnswerTexts() { return new[] { StdAnswerText }; }
    }

    public class StringListStdAnswer : StdAnswerBase
    {
        public List<string> StdAnswerLst { get; set; }
        public override IList<string> GetStdAnswerTexts() { return StdAnswerLst ?? new List<string>(); }
    }
}

namespace TALVEVEX.DorsaLin.DorsaLinRule.Office
{
    public class OfficePropValueBase
    {
        public string PropKey { get; set; }
        public string PropVal { get; set; }
        public string PropValDesc { get; set; }
    }
}
