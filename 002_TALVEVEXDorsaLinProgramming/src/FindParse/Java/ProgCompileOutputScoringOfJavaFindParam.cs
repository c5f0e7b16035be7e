using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.Log;
using TALVEVEX.DorsaLin.DorsaLinRule.KsAnswer;

namespace TALVEVEX.DorsaLin.Programming.FindParse.Java
{
    /// <summary>
    /// Java编程题的考生作答获取
    /// </summary>
    public class ProgCompileOutputScoringOfJavaFindParam : ProgCompileScoringFindParam
    {
        #region 字段。

        /// <summary>
        /// 记录接口。
        /// </summary>
        private ILogger log = LoggerClient.GetLogger("ProgCompileOutputScoringOfJavaFindParam");

        /// <summary>
        /// 运行Java程序的最长时间(毫秒)。
        /// </summary>
        private const int RunTimeout = 10000;

        #endregion

        #region XML配置属性。

        /// <summary>
        /// 生成的Jav文件名字。
        /// </summary>
        public string JavaClassFileName { get; set; }

        /// <summary>
        /// 定义用于比较的考试的标准答案。
        /// </summary>
        public string SysStdFile { get; set; }

        /// <summary>
        /// 比较类型。
        /// </summary>
        public int CompareType { get; set; }

        #endregion

        #region Java特殊作答。

        /// <summary>
        /// 获取考生作答。
        /// </summary>
        /// <param name="obj">获取的目标的结果文件。</param>
        /// <param name="scoringResourcePath">评分资源路径</param>
        /// <returns>获取的考生作答</returns>
        public override IKsAnswer GetKsAnswer(object obj, string scoringResourcePath)
        {
            if (obj == null || (obj as string) == null)
            {
                log.Fatal("传入的考生作答为空。程序返回");
                return null;
            }

            string curSrcFile = obj.ToString();

            KsAnswerOfString ksAnw = new KsAnswerOfString();

            //7.5 先对源文件进行编译操作
            int returnCode = CompileSrcFile(curSrcFile);
            log.Info("编译目标文件:'" + curSrcFile + "',编译返回码为:'" + returnCode.ToString() + "'");
            if (returnCode != 0)
            {
                ksAnw.KsAnswerTxt = "false";
                ksAnw.KsAnswerDescription = "编译失败.";
                return ksAnw;
            }

            string srcDir = System.IO.Path.GetDirectoryName(curSrcFile);
            // Path.Combine returns the second path as it is when that path is rooted, so combining
            // with srcDir again below does not double the folder.
            string newdest_fileName = System.IO.Path.Combine(srcDir, JavaClassFileName);

            // The program's standard output is compared with SysStdFile as a ProgOutput point compares its output file.
            string outFile = System.IO.Path.GetTempFileName();
            try
            {
                System.IO.File.WriteAllText(outFile, RunJavaClass(System.IO.Path.Combine(srcDir, newdest_fileName)));
                return new ProgOutputScoringFindParam { SysStdFile = SysStdFile, CompareType = CompareType }.GetKsAnswer(outFile, scoringResourcePath);
            }
            finally
            {
                System.IO.File.Delete(outFile);
            }
        }

        /// <summary>
        /// 执行Java Class文件。
        /// </summary>
        private string RunJavaClass(string fullPathFile)
        {
            using (System.Diagnostics.Process p = new System.Diagnostics.Process())
            {
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.UseShellExecute = false;

                // "java" must be found on the PATH. Standard error is read beside standard output, so
                // neither can block the run.
                p.StartInfo.FileName = "java";
                p.StartInfo.Arguments = "\"" + fullPathFile + "\"";
                p.Start();
                var errors = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEndAsync();
                // A program still running after RunTimeout is killed and scored on what it wrote.
                if (!p.WaitForExit(RunTimeout))
                {
                    p.Kill();
                }
                p.WaitForExit();
                log.Info("运行信息:" + errors.Result);
                return output.Result;
            }
        }
        #endregion
    }
}
