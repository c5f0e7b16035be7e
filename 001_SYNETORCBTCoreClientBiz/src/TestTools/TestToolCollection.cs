using log4net;
using System.Diagnostics;
using System.IO;

namespace SYNETOR.CBT.Core.ClientBiz.TestTools
{
    /// <summary>
    /// 考试工具集：启动和退出时结束从回写目录运行的程序（考生打开或编译运行的程序），
    /// 这些进程会占用文件，使回写目录无法清空。
    /// </summary>
    public class TestToolCollection : ITestToolCollection
    {
        static ILog _log = LogManager.GetLogger(typeof(TestToolCollection));
        private ClientPathDefine _clientPathDefine;

        public TestToolCollection(ClientPathDefine clientPathDefine)
        {
            _clientPathDefine = clientPathDefine;
        }

        public void ClearProcesses()
        {
            if (string.IsNullOrEmpty(_clientPathDefine.ReplyPath))
                return;
            string replyPath = Path.GetFullPath(_clientPathDefine.ReplyPath);
            int currentId = Process.GetCurrentProcess().Id;
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    // 无权访问或已退出的进程读取MainModule时抛出异常，跳过即可
                    if (process.Id != currentId && process.MainModule.FileName.StartsWith(replyPath, System.StringComparison.OrdinalIgnoreCase))
                    {
                        _log.Info($"结束进程{process.ProcessName}({process.Id})");
                        process.Kill();
                        process.WaitForExit(5000);
                    }
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    process.Dispose();
                }
            }
        }
    }
}
