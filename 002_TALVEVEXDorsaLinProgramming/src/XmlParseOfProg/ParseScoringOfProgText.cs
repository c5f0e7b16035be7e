using System.Xml;
using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.DorsaLinRule;
using TALVEVEX.DorsaLin.Programming.FindParse;
using SYNETOR.QB.FileOperationItem.Mark;

namespace TALVEVEX.DorsaLin.Programming.XmlParseOfProg
{
    /// <summary>
    /// The C, C++ and Java text parsers read the same three attributes and differ only in the
    /// parameter type they create, which lets later search code dispatch on that type.
    /// </summary>
    public class ParseScoringOfProgTextC : ParseScoringRuleOfProgram
    {
        protected override IFindParseParam ParseFindParam(XmlElement xe)
        {
            var findParam = new ProgTextFindParamOfC();
            findParam.BeginFlag = xe.GetAttribute(XmlScoringResource.BeginFlag);
            findParam.EndFlag = xe.GetAttribute(XmlScoringResource.EndFlag);
            // Seq passes through ScoringConst.SetFindParam, so it is stored in converted form
            // rather than as the attribute string.
            findParam.SeqOfFind = ScoringConst.SetFindParam(xe.GetAttribute(XmlScoringResource.Seq));

            return findParam;
        }
    }

    public class ParseScoringOfProgTextCPlus2 : ParseScoringRuleOfProgram
    {
        protected override IFindParseParam ParseFindParam(XmlElement xe)
        {
            var findParam = new ProgTextFindParamOfCPlus2();
            findParam.BeginFlag = xe.GetAttribute(XmlScoringResource.BeginFlag);
            findParam.EndFlag = xe.GetAttribute(XmlScoringResource.EndFlag);
            findParam.SeqOfFind = ScoringConst.SetFindParam(xe.GetAttribute(XmlScoringResource.Seq));

            return findParam;
        }
    }

    public class ParseScoringOfProgTextJava : ParseScoringRuleOfProgram
    {
        protected override IFindParseParam ParseFindParam(XmlElement xe)
        {
            var findParam = new ProgTextFindParamOfJava();
            findParam.BeginFlag = xe.GetAttribute(XmlScoringResource.BeginFlag);
            findParam.EndFlag = xe.GetAttribute(XmlScoringResource.EndFlag);
            findParam.SeqOfFind = ScoringConst.SetFindParam(xe.GetAttribute(XmlScoringResource.Seq));

            return findParam;
        }
    }

    /// <summary>
    /// VB reads many more attributes than the other languages; any of them that is absent comes
    /// through as an empty string.
    /// </summary>
    public class ParseScoringOfProgTextVB : ParseScoringRuleOfProgram
    {
        protected override IFindParseParam ParseFindParam(XmlElement xe)
        {
            var findParam = new ProgTextFindParamOfVB();
            findParam.BeginFlag = xe.GetAttribute(XmlScoringResource.BeginFlag);
            findParam.ParaFlag = xe.GetAttribute(XmlScoringResource.ParaFlag);
            findParam.ParaRow = ScoringConst.SetFindParam(xe.GetAttribute(XmlScoringResource.ParaRow));
            findParam.FlagSeq = ScoringConst.SetFindParam(xe.GetAttribute(XmlScoringResource.FlagSeq));
            findParam.EndFlag = xe.GetAttribute(XmlScoringResource.EndFlag);
            findParam.SeqOfFind = ScoringConst.SetFindParam(xe.GetAttribute(XmlScoringResource.Seq));
            findParam.Tag = xe.GetAttribute(XmlScoringResource.Tag);
            findParam.PropKey = xe.GetAttribute(XmlScoringResource.PropKey);
            // CtrlName is filled from the ColumnName attribute, not from an attribute named after
            // the control.
            findParam.CtrlName = xe.GetAttribute(XmlScoringResource.ColumnName);
            findParam.AttrName = xe.GetAttribute(XmlScoringResource.AttrName);
            findParam.FindText = xe.GetAttribute(XmlScoringResource.Find);
            findParam.ParentCtl = xe.GetAttribute(XmlScoringResource.ParentCtl);
            findParam.SysStdFile = xe.GetAttribute(XmlScoringResource.SysStdFile);
            findParam.MatchType = xe.GetAttribute(XmlScoringResource.MatchType);

            return findParam;
        }
    }
}
