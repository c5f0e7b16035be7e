/*
 * Handles start-up and shutdown of the client. Application_Init first stores the container,
 * because every other member resolves its services through it. It then configures logging and
 * clears state left by an earlier run. Next it sets up WinForms and the global exception handlers.
 * Finally it lets the program start only if both the server check and the version check pass. On
 * exit the same cleanup runs again, and the automation test manager is asked for the next test.
 * Both exception handlers log the error and show a message box, and a FatalException also closes
 * the application.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SYNETOR.CBT.Core.ClientBiz.AutomationTest;
using SYNETOR.CBT.Core.ClientBiz.Exception;
using SYNETOR.CBT.Core.ClientBiz.TestTools;
using SYNETOR.CBT.Core.ClientBiz.UI;
using SYNETOR.CBT.Core.ClientBiz.Utils;
using SYNETOR.CBT.Core.DomainModel;
using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.CBT.Core.DomainService;
using SYNETOR.CBT.Core.DomainService.Interface;
using SYNETOR.CBT.Core.Thrift.Service.Client.Common;
using SYNETOR.Infrastructure.IO;
using SYNETOR.Infrastructure.OS;
using SYNETOR.Infrastructure.WinForm;
using SYNETOR.Infrastructure.WinForm.ProcessBar;
using log4net;
using Telerik.WinControls;
using Telerik.WinControls.UI.Localization;
using log4net.Util;
using SimpleInjector;
using SimpleInjector.Extensions.ExecutionContextScoping;

namespace SYNETOR.CBT.Core.ClientBiz
{
    public class Global
    {
        static ILog _log = LogManager.GetLogger(typeof(Global));
        /// <summary>
        /// Static and set only by Application_Init; any member called before that would dereference
        /// a null container.
        /// </summary>
        private static Container Container;

        /// <summary>
        /// 程序初始化完成后且运行程序之前逻辑
        /// </summary>
        /// <param name="args">启动参数</param>
        /// <returns>返回true表示初始化正常,可以启动程序.否则不启动程序</returns>
        public static bool Application_Init(Container Container,string[] args)
        {
            // Must come first, since ClearControlsAndFiles and both checks below resolve services
            // from this container.
            Global.Container = Container;
            //初始化Log配置
            log4net.Config.XmlConfigurator.Configure();
            
            // Resets the keyboard hook, the app bar, the screen lock, tool processes and the reply
            // folder before any window exists, so a crashed previous session cannot leave the
            // machine locked.
            ClearControlsAndFiles();
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // CatchException sends UI-thread exceptions to Application_ThreadException instead of
            // the default dialog; WinForms only accepts this setting before any control is
            // created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            
            Application.ApplicationExit += Application_ApplicationExit;
            TelerikWinformLocalization.ChineseRadControlsLocalizationProvider.CreateLocalizationProvider();                          
            
            // With exactly one argument "--checkserver", only the server settings window is shown.
            // Init returns false whatever the window returns, so the main program never starts in
            // this mode.
            if (args.Length == 1 && args[0] == "--checkserver")
            {
                Container.GetInstance<ServerSettingWindow>().Execute();
                return false;
            }
          
            // Order matters: the version check asks the server for its requirement, so it runs
            // only once the server check has passed.
            if (!CheckServer()) return false;
            if (!CheckVersion()) return false;
            Container.GetInstance<AutomationTestManager>().InitParameter(args);
            return true;
        }

        /// <summary>
        /// Returns true when both checks complete without throwing. Any exception from either check
        /// opens the settings window, and its result decides whether start-up goes on.
        /// </summary>
        private static bool CheckServer()
        {
            try
            {
                ClientSetting setting = Container.GetInstance<ClientSetting>();
                ClientPathDefine clientPathDefine = Container.GetInstance<ClientPathDefine>();

                setting.CheckTestServer();
                setting.CheckFileServer(clientPathDefine.FileClientRsyncPath);

                return true;
            }
            catch
            {
                bool checkOk = Container.GetInstance<ServerSettingWindow>().Execute();
                return checkOk;
            }
        }

        /// <summary>
        /// 检查考试系统版本是否符合
        /// </summary>
        /// <returns></returns>
        private static bool CheckVersion()
        {
            // The execution-context scope lets scoped registrations, such as the service client
            // used below, be resolved here and disposed when the block ends.
            using (Container.BeginExecutionContextScope())
            {
                AppVersionRequirement clientVersionRequirement = Container.GetInstance<AppVersionRequirement>();
                AppVersionRequirement serverVersionRequirement = Container.GetInstance<SYNETOR.CBT.Core.Thrift.Service.Client.Common.VersionCheckService>().ServerVersionRequirement;
                // A null result means client and server are compatible. Otherwise Item1 names the
                // side that is too old, and Item2 and Item3 are its current and minimum versions,
                // as the messages below show.
                var checkResult =  SYNETOR.CBT.Core.DomainService.VersionCheckService.Check(clientVersionRequirement, serverVersionRequirement);
                if (checkResult != null)
                {
                    // Client too old: if the server offers an installer path, it is downloaded to
                    // the tmp folder under the base directory and launched. Otherwise the user is
                    // warned and the process ends.
                    if (checkResult.Item1 == ClientAppType.CLIENT_EXAM)
                    {
                        string filePath = string.Empty;
                        FileTransportService fts = Container.GetInstance<FileTransportService>();
                        ClientSetting clientSetting=  Container.GetInstance<ClientSetting>();
                        filePath = fts.GetFilePathInServer(ClientAppType.CLIENT_EXAM);                      
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            CBTMessageBox.Information("检测到新版本，即将下载安装...");                            
                            string localFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmp", Path.GetFileName(filePath));
                            // The first delegate downloads with the progress callback and
                            // cancellation token supplied by CBTProcess. The second starts the
                            // downloaded file with the server host and the file server host as two
                            // space-separated arguments.
                            CBTProcess.Process((showProcess, cancellationToken) =>
                            {
                                fts.DownCommonFile(filePath, localFilePath, showProcess, cancellationToken);
                            }, () =>
                            {
                                Process.Start(localFilePath, string.Format("{0} {1}", clientSetting.ServerHost, clientSetting.FileServerHost));                                
                            });
                        }
                        else
                        {
                            MessageBox.Show(string.Format("考试系统版本({0})过低,要求最低版本号({1})!{2}请升级考试系统!",
                           checkResult.Item2, checkResult.Item3, Environment.NewLine), "提示",
                           MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            Process.GetCurrentProcess().Kill();
                            Process.GetCurrentProcess().WaitForExit(1000);
                            return false;
                        }
                    }
                    else if (checkResult.Item1 == ClientAppType.SERVER)
                    {
                        MessageBox.Show(string.Format("考试服务器版本({0})过低,要求最低版本号({1}),请先升级考试服务器！{2}{3}点击【确定】将退出本程序",
                            checkResult.Item2, checkResult.Item3, Environment.NewLine, Environment.NewLine), "提示",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Process.GetCurrentProcess().Kill();
                        Process.GetCurrentProcess().WaitForExit(1000);
                        return false;
                    }
                    // Reached after the installer path and for any other app type, so the current
                    // program does not start.
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 检测程序实例
        /// </summary>
        /// <returns></returns>
        public static Process RunningInstance()
        {
            // Matches by process name and by the full path of the main module, so a same-named
            // executable from another folder is not counted. Non-matching Process objects are
            // disposed; the returned one is left for the caller. Returns null when no other
            // instance runs.
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (Process process in processes)
                if (process.Id != currentProcess.Id
                    && process.MainModule.FileName == currentProcess.MainModule.FileName)
                    return process;
                else
                    process.Dispose();
            return null;
        }

        /// <summary>
        /// 应用程序结束时，做清理操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            // Repeats the start-up reset so the machine is released on a normal exit.
            ClearControlsAndFiles();
            Container.GetInstance<AutomationTestManager>().NextAutomationTest();
        }

        /// <summary>
        /// 异常处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not derive from System.Exception; in that case ex is null and
            // the last branch prints the event args instead.
            var ex = e.ExceptionObject as System.Exception;
            _log.Error("Application_UnhandledException", ex);
            if (ex is FatalException)
            {
                // The timer is armed before the modal box. Its WinForms Tick is pumped by the
                // box's message loop, so Exit still happens after 5000 ms if nobody clicks. The
                // direct Exit call covers the case where the box is closed first.
                TimerHelper.Once(() => { System.Windows.Forms.Application.Exit(); }, 5000);
                TCMessageBox.Error(string.Format("{0}{1}考试系统即将退出！", ex.Message, Environment.NewLine), "Application_UnhandledException");
                System.Windows.Forms.Application.Exit();
            }
            else if (ex != null)
                TCMessageBox.Exception(ex, "Application_UnhandledException");
            else
                TCMessageBox.Error(string.Format("Application UnhandledError:{0}", e), "Application_UnhandledException");
        }

        /// <summary>
        /// 异常处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            var ex = e.Exception;
            _log.Error("Application_ThreadException", ex);
            if (ex is FatalException)
            {
                // Same sequence as the unhandled-exception handler: a 5000 ms forced exit, then
                // the error box, then an immediate exit once the box closes.
                TimerHelper.Once(() => { System.Windows.Forms.Application.Exit(); }, 5000);
                TCMessageBox.Error(string.Format("{0}{1}考试系统即将退出！", ex.Message, Environment.NewLine), "Application_ThreadException");
                System.Windows.Forms.Application.Exit();
            }
            else if (ex != null)
                TCMessageBox.Exception(ex, "Application_ThreadException");
            else
                TCMessageBox.Error(string.Format("Application ThreadError:{0}", e), "Application_ThreadException");
        }

        /// <summary>
        /// Shared by start-up and exit. It removes the keyboard hook, clears the app bar registered
        /// on a fixed window handle, unlocks the screen, clears test tool processes and empties the
        /// reply directory.
        /// </summary>
        private static void ClearControlsAndFiles()
        {
            Container.GetInstance<WinHookBase>().UninstallKeyboardHook();
            ApplicationBar.ClearBar((IntPtr)201555);
            Container.GetInstance<IContoller>().UnlockScreen();
            Container.GetInstance<ITestToolCollection>().ClearProcesses();

            FileUtils.EnsureDirectoryEmpty(Container.GetInstance<ClientPathDefine>().ReplyPath);
        }
    }
}
