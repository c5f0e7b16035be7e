using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using TALVEVEX.DorsaLin.DorsaLinRule.Office;
using TALVEVEX.DorsaLin.Programming.CommonParse;
using TALVEVEX.DorsaLin.Programming.CommonUtils;
using TALVEVEX.DorsaLin.Programming.FindParse;
using TALVEVEX.DorsaLin.Programming.FindParse.Java;
using TALVEVEX.DorsaLin.Programming.QuestItem;
using TALVEVEX.DorsaLin.ScoringRule;
using Xunit;
using static Tests.Programming.ProgKit;

namespace Tests.Programming
{
    public class ProgrammingTests : IDisposable
    {
        private readonly ProgKit kit = new ProgKit();
        public void Dispose() { kit.Dispose(); }

        private const string Text = "BeginFlag='/**********found**********/' EndFlag='/**********end**********/' Seq='1'";

        private const string Next = "\r\n/**********end**********/\r\n//*****found*****\r\n";

        private static string CSource(string line)
        {
            return "int main() {\r\n//*****found*****\r\n" + line + "\r\n/**********end**********/\r\n}\r\n";
        }

        // The parser is chosen by subject (ignoring case) and type; the quest keeps code, subject and file.
        [Theory]
        [InlineData("C", "ProgText", typeof(ProgTextFindParamOfC))]
        [InlineData("cplus2", "ProgText", typeof(ProgTextFindParamOfCPlus2))]
        [InlineData("Java", "progtext", typeof(ProgTextFindParamOfJava))]
        [InlineData("VB", "ProgText", typeof(ProgTextFindParamOfVB))]
        [InlineData("Web", "ProgText", typeof(ProgTextFindParamOfWeb))]
        [InlineData("C", "ProgCompile", typeof(ProgCompileScoringFindParam))]
        [InlineData("Java", "ProgCompile", typeof(ProgCompileScoringFindParam))]
        [InlineData("VB", "ProgOutput", typeof(ProgOutputScoringFindParam))]
        [InlineData("Java", "ProgCompileOutput", typeof(ProgCompileOutputScoringOfJavaFindParam))]
        public void ParseChoosesFindParamBySubjectAndType(string subject, string type, Type expected)
        {
            var quest = Parse(subject, "a.txt", Pt(type, "Seq='1'", "x"));
            Assert.IsType<QuestOfCLang>(quest);
            Assert.Equal("Q1", quest.QuestCode);
            Assert.Equal("a.txt", quest.SpGroupLst.Single().FileName);
            Assert.IsType(expected, quest.SpGroupLst[0].ScorePointDefineLst.Single().ScoringRule.FindParseParam);
        }

        [Theory]
        [InlineData("VB", "ProgCompile")]
        [InlineData("C", "ProgCompileOutput")]
        [InlineData("C", "Drawing")]
        public void UnsupportedTypeThrows(string subject, string type)
        {
            var ex = Assert.Throws<IllegalMarkParamException>(() => Parse(subject, "a.c", Pt(type, "", "x")));
            Assert.Contains(type, ex.Msg);
        }

        [Fact]
        public void ScorePointWithoutRuleAbortsQuestion()
        {
            Assert.Throws<IllegalMarkParamException>(() => Parse("C", "a.c", Pt("ProgText", Text, "x"), "<P ProgType='Drawing'/>"));
        }

        // Code between found markers, comments removed, spacing normalised, literals kept, zeros trimmed, C++ made C-like.
        [Theory]
        [InlineData("C", "  x = 2.50 ;  /* half */", "x=2.5;")]
        [InlineData("C", "printf( \"a  b\" , f( a , b ) ) ; // out", "printf(\"a  b\",f(a,b));")]
        [InlineData("C", "y = 000 + 1 ;", "y=0+1;")]
        [InlineData("CPlus2", "cout << s << std::endl ;", "cout<<s<<\"\\n\";")]
        [InlineData("CPlus2", "if ( p == NULL ) s[ 0 ] = '\\0' ;", "if(p==0)s[0]=0;")]
        [InlineData("CPlus2", "c = '\\n' ;", "c=\"\\n\";")]
        [InlineData("Java", "System.out.println( \"Hi \" + x ) ;", "System.out.println(\"Hi \"+x);")]
        [InlineData("C", "printf(\"x=%.2f\\n\", x);", "printf(\"x=%.2f\\n\",x);")]
        [InlineData("C", "if (sum > 0)\r\n        sum = sum - 1;", "if(sum>0)sum=sum-1;")]
        [InlineData("C", "x = 1 ;", "}", "BeginFlag='/**********end**********/' Seq='1'")]
        [InlineData("C", "x = 2.50 .", "x=2.5.")]
        [InlineData("C", "f(\"1\",\"2\",\"3\",\"4\",\"5\",\"6\",\"7\",\"8\",\"9\",\"10\",\"11\");" + Next + "a;" + Next + "b;" + Next + "c;" + Next + "d;"
            + Next + "e;" + Next + "f;" + Next + "g;" + Next + "h;" + Next + "i;" + Next + "g(\"x\");", "f(\"1\",\"2\",\"3\",\"4\",\"5\",\"6\",\"7\",\"8\",\"9\",\"10\",\"11\");")]
        public void ProgramTextIsNormalised(string subject, string line, string expected, string findParams = Text)
        {
            var r = kit.Score(subject, "prog.src", CSource(line), Pt("ProgText", findParams, expected)).Single();
            Assert.Equal(expected, r.KsAnswerText);
            Assert.True(r.Passed, r.Description);
        }

        [Theory]
        [InlineData("BeginFlag='/*none*/' EndFlag='/**********end**********/' Seq='1'", "找不到指定的开始标记或结束标记")]
        [InlineData("BeginFlag='/**********found**********/' EndFlag='/**********end**********/' Seq='2'", "不在解析后范围之内")]
        [InlineData("BeginFlag='' Seq='1'", "不能为空")]
        public void MarkerErrorsFailOnlyThatPoint(string findParams, string message)
        {
            var rs = kit.Score("C", "p.c", CSource("x=1;"), Pt("ProgText", findParams, "x=1;"), Pt("ProgText", Text, "x=1;"));
            Assert.False(rs[0].Passed);
            Assert.Contains(message, rs[0].Description);
            Assert.True(rs[1].Passed);
        }

        private const string Form = "VERSION 5.00\r\nBegin VB.Form Form1 \r\n   Caption = \"Form1\"\r\n   Begin VB.Frame Frame1 \r\n"
            + "      Height = 2000\r\n      Left = 100\r\n      Top = 100\r\n      Width = 3000\r\n      Begin VB.CommandButton Command1 \r\n"
            + "         Caption = \"OK\"\r\n         Height = 400\r\n         Left = 200\r\n         Top = 300\r\n         Width = 1000\r\n"
            + "      End\r\n   End\r\n   Begin VB.TextBox Text1 \r\n      Height = 300\r\n      Left = 100\r\n      Top = 2500\r\n      Width = 1000\r\n   End\r\nEnd\r\n"
            + "Private Sub Command1_Click()\r\n  ' comment\r\n  Dim s As String\r\n  If s = \"\" Then\r\n    s = \"x\" ' set\r\n  End If\r\nEnd Sub\r\n";

        // Each VB check, chosen by PropKey (empty: code between markers).
        [Theory]
        [InlineData("BeginFlag='Private Sub Command1_Click()' EndFlag='End Sub' Seq='1'", "Dim s As String If s = \"\" Then s = \"x\" End If")]
        [InlineData("BeginFlag='Private Sub Command1_Click()' EndFlag='End Sub' Seq='1' ParaFlag='If s' ParaRow='1'", "s = \"x\"")]
        [InlineData("BeginFlag='Private Sub Form_Load()' EndFlag='End Sub' Seq='1'", "未编写\"Private Sub Form_Load()...End Sub\"代码")]
        [InlineData("PropKey='IsExistsControl' ColumnName='Begin VB.TextBox Text1'", "True")]
        [InlineData("PropKey='isexistscontrol' ColumnName='Begin VB.TextBox Text'", "False")]
        [InlineData("PropKey='CtlDefCount' ColumnName='Begin VB.CommandButton Command1'", "1")]
        [InlineData("PropKey='GetCtlAttr' ColumnName='Begin VB.CommandButton Command1' AttrName='Caption'", "OK")]
        [InlineData("PropKey='GetCtlAttr' ColumnName='Begin VB.TextBox Text1' AttrName='Tag'", "未设置该属性")]
        [InlineData("PropKey='GetCtlAttr' ColumnName='Begin VB.Label Label1' AttrName='Caption'", "未定义控件Label Label1")]
        [InlineData("PropKey='IsCtl1IncludeCtl2' BeginFlag='Begin VB.Frame Frame1' EndFlag='Begin VB.CommandButton Command1'", "True")]
        [InlineData("PropKey='IsCtl1IncludeCtl2' BeginFlag='Begin VB.Frame Frame1' EndFlag='Begin VB.TextBox Text1'", "False")]
        [InlineData("PropKey='IsCtl1IncludeCtl2Ofposition' ParentCtl='Begin VB.Frame Frame1' ColumnName='Begin VB.CommandButton Command1'", "True")]
        [InlineData("PropKey='IsCtl1IncludeCtl2Ofposition' ParentCtl='Begin VB.Frame Frame1' ColumnName='Begin VB.TextBox Text1'", "False")]
        [InlineData("PropKey='GetParentCtl' ColumnName='Begin VB.CommandButton Command1'", "Frame Frame1")]
        [InlineData("PropKey='FindText' Find='Dim s' Seq='0'", "True")]
        [InlineData("PropKey='FindText' Seq='2'", "BeginVB.FormForm1")]
        [InlineData("PropKey='FindText' Find='End Sub' Seq='30'", "True")]
        [InlineData("PropKey='FileCompare' SysStdFile='std.frm' MatchType='97'", "True")]
        [InlineData("PropKey='FileCompare' SysStdFile='std.frm'", "False")]
        [InlineData("PropKey='FileCompare' SysStdFile='same.frm'", "True")]
        public void VisualBasicChecks(string findParams, string expected)
        {
            kit.Write("std.frm", Form.ToLower());
            kit.Write("same.frm", Form);
            var r = kit.Score("VB", "Form1.frm", Form, Pt("ProgText", findParams, expected)).Single();
            Assert.Equal(expected, r.KsAnswerText);
            Assert.True(r.Passed, r.Description);
        }

        [Fact]
        public void VisualBasicUnclosedQuoteIsOneLiteral()
        {
            var marks = new Dictionary<string, string>();
            string handled = HandleFormat.HandleVBStringFormat("s = \"a  b", ref marks, 1);
            Assert.Equal("s=\"a  b", HandleFormat.RecoveryVbStringFormat(handled, marks));
        }

        [Fact]
        public void UnknownVisualBasicCheckFails()
        {
            var r = kit.Score("VB", "Form1.frm", Form, Pt("ProgText", "PropKey='Colour'", "x")).Single();
            Assert.False(r.Passed);
            Assert.Contains("Colour", r.Description);
        }

        // Web page text between markers, read in the given encoding.
        [Fact]
        public void WebTextReadInEncoding()
        {
            File.WriteAllText(Path.Combine(kit.Dir, "index.htm"), "<body>\r\n<!--begin-->\r\n<p title=\"a  b\">你好  世界</p> <!-- note -->\r\n<!--end-->\r\n</body>", Encoding.GetEncoding("gb2312"));
            var quest = Parse("Web", "index.htm", Pt("ProgText", "BeginFlag='&lt;!--begin--&gt;' EndFlag='&lt;!--end--&gt;' Seq='1' FileEncoding='gb2312'", "<p title=\"a  b\">你好 世界</p>"));
            var r = quest.Score(kit.Dir, kit.Dir).Single();
            Assert.True(r.Passed, r.Description);
        }

        // Program output against a standard file.
        [Theory]
        [InlineData("CompareType='0' CompareValueType='0'", "3\r\n6\r\n9", "true")]
        [InlineData("CompareType='0' CompareValueType='0'", "3\r\n7\r\n9", "false")]
        [InlineData("CompareType='0' CompareValueType='0'", "3\r\n6", "false")]
        [InlineData("CompareType='0' CompareValueType='1'", "3.0\r\n 6 \r\n9.00", "true")]
        [InlineData("CompareType='0' CompareValueType='2'", "3\r\n6\r\n9 ", "true")]
        [InlineData("CompareType='0' CompareValueType='2'", "3\r\n6 0\r\n9", "false")]
        [InlineData("CompareType='1'", "3\r\n6\r\n9", "true")]
        [InlineData("CompareType='1'", "3\r\n6\r\n10", "false")]
        [InlineData("CompareType='2' Row='2'", "3\r\n6 0\r\n9", "60")]
        [InlineData("CompareType='2' Row='0'", "3\r\n6\r\n9", "3#6#9")]
        [InlineData("CompareType='2' Row='5'", "3", "5行不存在")]
        [InlineData("CompareType='2' Row='3' Find='9'", "3\r\n6\r\n9 9", "True")]
        [InlineData("CompareType='0' CompareValueType='0'", null, "false")]
        public void OutputComparedWithStandardFile(string findParams, string output, string expected)
        {
            kit.Write("std.txt", "3\r\n6\r\n9");
            if (output != null) kit.Write("out.txt", output);
            var r = Parse("C", "out.txt", Pt("ProgOutput", "SysStdFile='std.txt' " + findParams, expected)).Score(kit.Dir, kit.Dir).Single();
            Assert.Equal(expected, r.KsAnswerText);
            Assert.True(r.Passed, r.Description);
        }

        // Compile checks run the configured compiler; Java compile and run, its output against a standard file.
        private const string Run = "CompilerExe='javac' JavaClassFileName='Hello.java' SysStdFile='std.txt' CompareType='0'";
        [Theory]
        [InlineData("C", "ProgCompile", "CompilerExe='gcc' CompileOptions='-o p'", "p.c", "int main(){return 0;}", "true")]
        [InlineData("C", "ProgCompile", "CompilerPath='/usr/bin' CompilerExe='gcc' CompileOptions='-o p'", "p.c", "int main(){return 0}", "false")]
        [InlineData("Java", "ProgCompile", "CompilerExe='javac'", "Hello.java", "class Hello{}", "true")]
        [InlineData("Java", "ProgCompile", "CompilerExe='javac'", "Hello.java", "class Hello{", "false")]
        [InlineData("Java", "ProgCompileOutput", Run, "Hello.java", "class Hello{public static void main(String[] a){System.err.print(new String(new char[200000]));System.out.println(\"Hello \"+55);}}", "true")]
        [InlineData("Java", "ProgCompileOutput", Run, "Hello.java", "class Hello{public static void main(String[] a){System.out.println(\"Hello 5\");}}", "false")]
        [InlineData("Java", "ProgCompileOutput", Run, "Hello.java", "class Hello{", "false")]
        [InlineData("Java", "ProgCompileOutput", Run, "Hello.java", "class Hello{public static void main(String[] a){while(true);}}", "false")]
        public void CompileWithConfiguredCompiler(string subject, string type, string findParams, string file, string source, string expected)
        {
            kit.Write("std.txt", "Hello 55");
            var r = kit.Score(subject, file, source, Pt(type, findParams, expected)).Single();
            Assert.True(r.Passed, r.Description);
            Assert.Equal(expected, r.KsAnswerText);
        }

        // Standard answers with templates.
        [Theory]
        [InlineData("#{+i~1}!;", "", "i = i + 1 ;", true)]
        [InlineData("#{+i~1}!;", "", "++ i ;", true)]
        [InlineData("#{-j~2}!;", "", "j -= 2 ;", true)]
        [InlineData("#{-j~2}!;", "", "j-- ;", false)]
        [InlineData("x=|\\1,2\\|;", "1", "x = 2 ;", true)]
        [InlineData("y={3,,4};", "1", "y = 4 ;", true)]
        [InlineData("z=[5,6];", "1", "z = 7 ;", false)]
        [InlineData("main(String[] args)", "1", "main(String[] args)", false)]
        [InlineData("p(\"#{}!\");", "", "p(\"#{}!\");", true)]
        public void TemplatesExpandStandardAnswers(string value, string valType, string line, bool passed)
        {
            string point = "<P ProgType='ProgText'><MarkRuleGroup><FindParams " + Text + "/><StdAnswer AnsType='1'><Value ValType='"
                + valType + "'>" + value + "</Value></StdAnswer></MarkRuleGroup></P>";
            var rs = kit.Score("C", "p.c", CSource(line), point, Pt("ProgText", Text, "x"));
            Assert.Equal(passed, rs[0].Passed);
            Assert.Equal(2, rs.Count);
        }

        // The helpers ProgrammingScoreUtils offers callers.
        [Fact]
        public void ScoreUtilsHelpers()
        {
            var sb = new StringBuilder();
            ProgrammingScoreUtils.JoinToString(sb, 3.14159);
            ProgrammingScoreUtils.JoinToString(sb, "a");
            Assert.Equal("3.14,a", ProgrammingScoreUtils.RemoveLastSplitChar(sb.ToString()));
            Assert.False(ProgrammingScoreUtils.IsNumeric("x1"));
            string file = kit.Write("a.docx", "");
            Assert.True(ProgrammingScoreUtils.FileExist(new FileInfo(file)));
            Assert.False(ProgrammingScoreUtils.FileExist(new FileInfo(file + "x")));
            Assert.Equal("", ProgrammingScoreUtils.HanleFileExceptionWinTest(file, new[] { ".DOCX" }.ToList()));
            Assert.Contains("不是正规的文档", ProgrammingScoreUtils.HanleFileExceptionWinTest(file, new[] { ".xls" }.ToList()));
            Assert.Throws<IllegalMarkParamException>(() => ProgrammingScoreUtils.HanleFileException(new FileInfo(file + "x"), new[] { ".docx" }.ToList()));
            Assert.Throws<IllegalMarkParamException>(() => ProgrammingScoreUtils.GetException(new FileInfo(file), new[] { ".xls" }.ToList()));
            var props = new[] { new OfficePropValueBase { PropKey = "Bold", PropVal = "1", PropValDesc = "粗体" } }.ToList();
            Assert.Equal("Bold = 1(粗体)", ProgrammingScoreUtils.BuildOpvbInfo(props).Trim());
            Assert.Equal("Bold = 1", ProgrammingScoreUtils.BuildOpvbInfo1(props).Trim());
        }
    }
}
