using System.Xml;
using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.DorsaLinRule;
using TALVEVEX.DorsaLin.Programming.FindParse;
using SYNETOR.QB.FileOperationItem.Mark;

namespace TALVEVEX.DorsaLin.Programming.XmlParseOfProg
{
    /// <summary>
    /// Builds the search parameters for a compile check; XmlProgSimpFactory hands this parser out
    /// for both C and Java subjects under the ProgCompile type.
    /// </summary>
    public class ParseScoringOfCompile : ParseScoringRuleOfProgram
    {
        /// <summary>
        /// 解析查找参数
        /// </summary>
        /// <param name="xe">XML元素</param>
        /// <returns>查找参数</returns>
        protected override IFindParseParam ParseFindParam(XmlElement xe)
        {
            var findParam = new ProgCompileScoringFindParam();
            // GetAttribute returns an empty string, not null, when an attribute is absent, so
            // missing compiler settings arrive here as empty strings.
            findParam.CompilerPath = xe.GetAttribute(XmlScoringResource.CompilerPath);
            findParam.CompilerExe = xe.GetAttribute(XmlScoringResource.CompilerExe);
            findParam.CompileOptions = xe.GetAttribute(XmlScoringResource.CompileOptions);
            findParam.CompileOutput = xe.GetAttribute(XmlScoringResource.CompileOutput);

            return findParam;
        }
    }
}
