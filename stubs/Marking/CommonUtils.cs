// Stand-in for the scoring framework's utilities (TALVEVEX.DorsaLin.CommonUtils): strings, files, XML names.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;

namespace TALVEVEX.DorsaLin.CommonUtils
{
    public static class StringUtils
    {
        /// <summary>单个字符是否字母（"" 与 "_" 不是）</summary>
        public static bool IsAlpha(string s)
        {
            return s != null && s.Length == 1 && char.IsLetter(s[0]);
        }

        /// <summary>单个字符是否数字 0-9</summary>
        public static bool IsNumberic(string s)
        {
            return s != null && s.Length == 1 && s[0] >= '0' && s[0] <= '9';
        }

        /// <summary>两个数值相等；不是数值时按文本比较</summary>
        public static bool IsEqualOfNumberic(string a, string b)
        {
            double x, y;
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                return x == y;
            return a == b;
        }

        public static int SetFindParam(string value)
        {
            return ScoringConst.SetFindParam(value);
        }
    }

    public static class ScoringConst
    {
        /// <summary>属性文本转整数，空或非数字为 0</summary>
        public static int SetFindParam(string value)
        {
            int result;
            return int.TryParse((value ?? "").Trim(), out result) ? result : 0;
        }
    }

    public static class ReadFileUtils
    {
        /// <summary>按行读取文件（UTF-8，有 BOM 时按 BOM），文件不存在时抛出 IllegalMarkParamException</summary>
        public static List<string> ReadFileStringList(string path)
        {
            if (!File.Exists(path))
                throw new IllegalMarkParamException("文件", "文件'" + path + "'不存在");
            return File.ReadAllLines(path).ToList();
        }

        public static long GetFileStreamLen(string path)
        {
            return new FileInfo(path).Length;
        }
    }

    /// <summary>
    /// 评分 XML 的元素名与属性名。
    /// </summary>
    public static class XmlScoringResource
    {
        public const string RootNodeName = "Quest";
        public const string QuestCode = "QuestCode";
        public const string SubjectType = "SubjectType";
        public const string FileName = "FileName";
        public const string DetermineFile = "DetermineFile";
        public const string FuncType = "FuncType";
        public const string ParseType = "ParseType";
        public const string ProgType = "ProgType";
        public const string MarkRuleGroup = "MarkRuleGroup";
        public const string FindParams = "FindParams";
        public const string OperatorParam = "OperatorParam";
        public const string Operator = "Operator";
        public const string StdAnswer = "StdAnswer";
        public const string AnsType = "AnsType";
        public const string Value = "Value";
        public const string ValueDesc = "ValueDesc";
        public const string BeginFlag = "BeginFlag";
        public const string EndFlag = "EndFlag";
        public const string Seq = "Seq";
        public const string ParaFlag = "ParaFlag";
        public const string ParaRow = "ParaRow";
        public const string FlagSeq = "FlagSeq";
        public const string Tag = "Tag";
        public const string PropKey = "PropKey";
        public const string ColumnName = "ColumnName";
        public const string AttrName = "AttrName";
        public const string ParentCtl = "ParentCtl";
        public const string MatchType = "MatchType";
        public const string Find = "Find";
        public const string SysStdFile = "SysStdFile";
        public const string CompareType = "CompareType";
        public const string CompareValueType = "CompareValueType";
        public const string Row = "Row";
        public const string CompilerPath = "CompilerPath";
        public const string CompilerExe = "CompilerExe";
        public const string CompileOptions = "CompileOptions";
        public const string CompileOutput = "CompileOutput";
        public const string JavaClassFileName = "JavaClassFileName";
        public const string FileEncoding = "FileEncoding";
    }
}
