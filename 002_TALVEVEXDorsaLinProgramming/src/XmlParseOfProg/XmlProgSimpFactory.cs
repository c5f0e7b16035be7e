using System;
using SYNETOR.QB.FileOperationItem.Mark;
using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.DorsaLinRule;
using TALVEVEX.DorsaLin.DorsaLinRule.BaseClass;
using TALVEVEX.DorsaLin.Programming.CommonUtils;
using TALVEVEX.DorsaLin.ScoringRule;

namespace TALVEVEX.DorsaLin.Programming.XmlParseOfProg
{
    public class XmlProgSimpFactory
    {
        /// <summary>
        /// Returns null for any combination not listed here, and ProgParseQuestScoreXml turns that
        /// null into an IllegalMarkParamException.
        /// </summary>
        public static ParseScoringRuleBase GetParserByType(string subjectType, string type)
        {
            // Type and subject names are compared with the enum names, ignoring case.
            if (ProgTextTypeEnum.ProgText.ToString().Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                if (ProgramSubjectEnum.C.ToString().Equals(subjectType, StringComparison.OrdinalIgnoreCase))
                {
                    return new ParseScoringOfProgTextC();
                }
                else if (ProgramSubjectEnum.CPlus2.ToString().Equals(subjectType, StringComparison.OrdinalIgnoreCase))
                {
                    return new ParseScoringOfProgTextCPlus2();
                }
                else if (ProgramSubjectEnum.Java.ToString().Equals(subjectType, StringComparison.OrdinalIgnoreCase))
                {
                    return new ParseScoringOfProgTextJava();
                }
                else if (ProgramSubjectEnum.VB.ToString().Equals(subjectType, StringComparison.OrdinalIgnoreCase))
                {
                    return new ParseScoringOfProgTextVB();
                }
                else if (ProgramSubjectEnum.Web.ToString().Equals(subjectType, StringComparison.OrdinalIgnoreCase))
                {
                    return new ParseScoringOfProgTextWeb();
                }
            }
            else if (ProgTextTypeEnum.ProgCompile.ToString().Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                //编译C程序
                if (ProgramSubjectEnum.C.ToString().Equals(subjectType, StringComparison.OrdinalIgnoreCase) || 
                    ProgramSubjectEnum.Java.ToString().Equals(subjectType, StringComparison.OrdinalIgnoreCase))
                {
                    // C and Java share one compile parser; any other subject gets null for
                    // ProgCompile.
                    return new ParseScoringOfCompile();
                }
            }
            else if (ProgTextTypeEnum.ProgOutput.ToString().Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                // ProgOutput is the only type that does not depend on the subject.
                return new ParseScoringOfOutput();
            }
            else if (ProgTextTypeEnum.ProgCompileOutput.ToString().Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                // ProgCompileOutput is supported only for Java.
                if (ProgramSubjectEnum.Java.ToString().Equals(subjectType, StringComparison.OrdinalIgnoreCase))
                {
                    return new ParseScoringOfCompileOutputOfJava();
                }
            }
            return null;
        }
    }
}
