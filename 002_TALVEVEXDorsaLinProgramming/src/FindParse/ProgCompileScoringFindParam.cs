using System.Diagnostics;
using System.IO;
using TALVEVEX.DorsaLin.DorsaLinRule;
using TALVEVEX.DorsaLin.DorsaLinRule.KsAnswer;
using TALVEVEX.DorsaLin.Log;

namespace TALVEVEX.DorsaLin.Programming.FindParse
{
    /// <summary>
    /// 编译考生程序：编译成功作答为"true"，否则为"false"。CompileOutput 的含义无线索，不使用。
    /// </summary>
    public class ProgCompileScoringFindParam : IFindParseParam
    {
        private ILogger log = LoggerClient.GetLogger("ProgCompileScoringFindParam");

        /// <summary>编译器所在目录，空时从PATH查找</summary>
        public string CompilerPath { get; set; }
        /// <summary>编译器程序名</summary>
        public string CompilerExe { get; set; }
        /// <summary>编译选项</summary>
        public string CompileOptions { get; set; }
        /// <summary>编译输出</summary>
        public string CompileOutput { get; set; }

        public virtual IKsAnswer GetKsAnswer(object obj, string scoringResourcePath)
        {
            if (obj == null || (obj as string) == null)
            {
                log.Fatal("传入的考生作答为空。程序返回");
                return null;
            }

            KsAnswerOfString ksAnw = new KsAnswerOfString();
            int returnCode = CompileSrcFile(obj.ToString());
            log.Info("编译目标文件:'" + obj + "',编译返回码为:'" + returnCode + "'");
            // The answer is the string "true" only for exit code 0; any other code gives "false"
            // and a description.
            ksAnw.KsAnswerTxt = returnCode == 0 ? "true" : "false";
            if (returnCode != 0)
                ksAnw.KsAnswerDescription = "编译失败.";
            return ksAnw;
        }

        /// <summary>
        /// 在源文件所在目录运行编译器，返回编译器的退出码。
        /// </summary>
        protected int CompileSrcFile(string srcFile)
        {
            // Made absolute so the quoted argument stays valid once the working directory moves to
            // the source's folder.
            srcFile = Path.GetFullPath(srcFile);
            using (Process p = new Process())
            {
                // With CompilerPath null or empty this is just CompilerExe; a program that cannot
                // be found makes Start throw, and that propagates.
                p.StartInfo.FileName = Path.Combine(CompilerPath ?? "", CompilerExe ?? "");
                // Trim drops the leading space when CompileOptions is null, leaving only the
                // quoted path.
                p.StartInfo.Arguments = (CompileOptions + " \"" + srcFile + "\"").Trim();
                p.StartInfo.WorkingDirectory = Path.GetDirectoryName(srcFile);
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.Start();
                // stderr is read asynchronously while stdout is drained, so a compiler filling
                // either pipe cannot stall both processes.
                var errors = p.StandardError.ReadToEndAsync();
                string messages = p.StandardOutput.ReadToEnd() + errors.Result;
                p.WaitForExit();
                log.Info("编译信息:" + messages);
                return p.ExitCode;
            }
        }

        public string GetFindParseParamToString()
        {
            return "编译器'" + Path.Combine(CompilerPath ?? "", CompilerExe ?? "") + "' 编译选项'" + CompileOptions + "'";
        }
    }
}
