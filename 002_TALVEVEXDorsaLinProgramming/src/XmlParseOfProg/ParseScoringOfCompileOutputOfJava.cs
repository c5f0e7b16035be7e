using System.Xml;
using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.DorsaLinRule;
using TALVEVEX.DorsaLin.Programming.FindParse.Java;
using SYNETOR.QB.FileOperationItem.Mark;

namespace TALVEVEX.DorsaLin.Programming.XmlParseOfProg
{
    /// <summary>
    /// Only used for Java subjects with the ProgCompileOutput type; it combines the compile
    /// settings with an output comparison against a standard file.
    /// </summary>
    public class ParseScoringOfCompileOutputOfJava : ParseScoringRuleOfProgram
    {
        protected override IFindParseParam ParseFindParam(XmlElement xe)
        {
            var findParam = new ProgCompileOutputScoringOfJavaFindParam();
            findParam.CompilerPath = xe.GetAttribute(XmlScoringResource.CompilerPath);
            findParam.CompilerExe = xe.GetAttribute(XmlScoringResource.CompilerExe);
            findParam.CompileOptions = xe.GetAttribute(XmlScoringResource.CompileOptions);
            findParam.CompileOutput = xe.GetAttribute(XmlScoringResource.CompileOutput);
            // The class file name is read alongside the compile settings, so the one element
            // describes both the build and what is run.
            findParam.JavaClassFileName = xe.GetAttribute(XmlScoringResource.JavaClassFileName).Trim();

            findParam.SysStdFile = xe.GetAttribute(XmlScoringResource.SysStdFile);
            // CompareType goes through ScoringConst.SetFindParam rather than being stored as the
            // raw attribute text.
            findParam.CompareType = ScoringConst.SetFindParam(xe.GetAttribute(XmlScoringResource.CompareType));
                
            return findParam;
        }
    }
}
