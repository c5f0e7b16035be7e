using System.Xml;
using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.DorsaLinRule;
using TALVEVEX.DorsaLin.Programming.FindParse;
using SYNETOR.QB.FileOperationItem.Mark;

namespace TALVEVEX.DorsaLin.Programming.XmlParseOfProg
{
    /// <summary>
    /// Compares program output with a standard file; chosen for every subject under the ProgOutput
    /// type.
    /// </summary>
    public class ParseScoringOfOutput : ParseScoringRuleOfProgram
    {
        protected override IFindParseParam ParseFindParam(XmlElement xe)
        {
            var findParam = new ProgOutputScoringFindParam();
            findParam.SysStdFile = xe.GetAttribute(XmlScoringResource.SysStdFile);
            // The numeric fields go through ScoringConst.SetFindParam; SysStdFile and Find are
            // kept as raw attribute strings.
            findParam.CompareType = ScoringConst.SetFindParam(xe.GetAttribute(XmlScoringResource.CompareType));
            findParam.CompareValueType = ScoringConst.SetFindParam(xe.GetAttribute(XmlScoringResource.CompareValueType));
            findParam.Row = ScoringConst.SetFindParam(xe.GetAttribute(XmlScoringResource.Row));
            findParam.Find = xe.GetAttribute(XmlScoringResource.Find);

            return findParam;
        }
    }
}
