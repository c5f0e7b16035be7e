using System.Xml;
using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.DorsaLinRule;
using TALVEVEX.DorsaLin.Programming.FindParse;
using SYNETOR.QB.FileOperationItem.Mark;

namespace TALVEVEX.DorsaLin.Programming.XmlParseOfProg
{
    /// <summary>
    /// Same as the other text parsers, plus FileEncoding, which is left as an empty string when the
    /// attribute is absent.
    /// </summary>
    public  class ParseScoringOfProgTextWeb : ParseScoringRuleOfProgram
    {
        protected override IFindParseParam ParseFindParam(XmlElement xe)
        {
            var findParam = new ProgTextFindParamOfWeb();
            findParam.BeginFlag = xe.GetAttribute(XmlScoringResource.BeginFlag);
            findParam.EndFlag = xe.GetAttribute(XmlScoringResource.EndFlag);
            findParam.SeqOfFind = ScoringConst.SetFindParam(xe.GetAttribute(XmlScoringResource.Seq));
            findParam.FileEncoding = xe.GetAttribute(XmlScoringResource.FileEncoding);

            return findParam;
        }
    }
}
