using CefSharp;
using log4net;
using SimpleInjector;
using SimpleInjector.Extensions.ExecutionContextScoping;
using SYNETOR.CBT.Core.ClientBiz;
using SYNETOR.CBT.Core.ClientBiz.AutomationTest;
using SYNETOR.CBT.Core.ClientBiz.Engine;
using SYNETOR.CBT.Core.ClientBiz.Utils;
using SYNETOR.CBT.Core.DomainModel;
using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.CBT.Core.DomainService.Interface;
using SYNETOR.CBT.Core.Thrift.Service.Client;
using SYNETOR.CBT.Core.Thrift.Service.Client.Common;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Forms;

[assembly: System.Reflection.AssemblyVersion("1.0.0.0")]

namespace SYNETOR.CBT.Client
{
    /// <summary>
    /// 考试客户端入口。参数：考生代码 [二次登录密码]；--auto 考生代码1[,考生代码2...]（自动化测试）；--checkserver（服务器设置）。
    /// </summary>
    static class Program
    {
        static ILog _log = LogManager.GetLogger(typeof(Program));

        [STAThread]
        static void Main(string[] args)
        {
            var container = new Container();
            container.Options.DefaultScopedLifestyle = new ExecutionContextScopeLifestyle();
            ContainerHelper.RegClientBizObject(container);
            RegServices(container);
            if (!Global.Application_Init(container, args))
                return;

            Cef.Initialize();
            var setting = container.GetInstance<ClientSetting>();
            setting.Load();
            var paths = container.GetInstance<ClientPathDefine>();
            if (setting.TestingEnvDetModeOption && !VerifyEnvironment(paths.ReplyPath))
                return;
            var ctl = container.GetInstance<IContoller>();
            ctl.RegisterAutomationTestOnOff();
            ctl.RegisteAltF4ApplicationExit();

            var auto = container.GetInstance<AutomationCase>();
            bool automation = auto.Next && auto.CandidateCode != null;
            var codes = args.Where(x => !x.StartsWith("--")).ToArray();
            string code = automation ? auto.CandidateCode : codes.FirstOrDefault();
            if (string.IsNullOrEmpty(code))
            {
                MessageBox.Show("用法：CBTClient 考生代码 [二次登录密码]", "考试系统");
                return;
            }

            var engine = container.GetInstance<TestEngine>();
            engine.PaperPagePath = paths.PagePath;
            engine.PaperResourcePath = paths.ResourcePath;
            engine.RsyncExeFullPath = paths.FileClientRsyncPath;
            engine.RsyncServerAddress = setting.FileServerHost;
            engine.RsyncServerPort = setting.FileServerRsyncPort;
            engine.TimerExceptionRaise.Merge(engine.HeartBeatTimer.ExceptionRaise).Subscribe(x => _log.Error(x.Key, x.Value));

            var login = container.GetInstance<LoginEngine>();
            // 推送连接在BeforeTesting中创建，服务器强制交卷后经界面线程的同步上下文退出程序
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                Login(login, engine, auto, automation, code, codes.Skip(1).FirstOrDefault());
                login.BeforeTesting(true, (ConfigurationManager.AppSettings["ProcessMonitorTimer.MonitorProcessList"] ?? "").Split(','));
                ctl.LockScreen();
                engine.SetCurrentFileOperationInteractions(engine.Paper.Interactions.Select(x => x.Value));
                engine.Start();
                engine.TestClock.Start();
                // 题号范围按交互所在的页面定页号范围，页面在Start中生成
                var seqs = engine.Paper.Interactions.Select(x => x.Value.ViewSeq).ToList();
                engine.MinInteractionViewSeq = seqs.Min();
                engine.MaxInteractionViewSeq = seqs.Max();
                // 自动作答要在考试文件夹准备好之后、第一次进入页面之前生成
                if (automation)
                    engine.CreateAutoTestReply();
            }
            catch (Exception e)
            {
                _log.Error("登录或启动考试失败", e);
                if (!automation)
                    MessageBox.Show(e.Message, "考试系统");
                // 经消息循环退出，ApplicationExit的清理和下一个自动化用例才会执行
                TimerHelper.Once(Application.Exit, 1);
                Application.Run();
                return;
            }

            Application.Run(new MainForm(engine, login, ctl, setting.DevMode, auto, automation));
            Cef.Shutdown();
        }

        /// <summary>
        /// 检测考试环境：屏幕分辨率或作答文件夹所在磁盘的剩余空间不足时提示并退出；内存不足时询问是否继续
        /// </summary>
        static bool VerifyEnvironment(string replyPath)
        {
            try
            {
                LocalComputer.VerifyScreenBounds();
                LocalComputer.VerifyDiskDriveFreeSpace(Path.GetPathRoot(Path.GetFullPath(replyPath)));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "考试系统");
                return false;
            }
            try
            {
                LocalComputer.VerifyMemoryDriveSize();
            }
            catch (SystemException e)
            {
                return MessageBox.Show(e.Message, "考试系统", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
            }
            return true;
        }

        /// <summary>
        /// 登录考生，取得考试会话：已有会话时按服务器授权恢复或重考，否则需要二次登录密码（自动化测试按AgainCreateSessionType）
        /// </summary>
        static void Login(LoginEngine login, TestEngine engine, AutomationCase auto, bool automation, string code, string password)
        {
            login.InitTestCandidateInfo(code);
            login.LoginLSession();
            engine.HeartBeatTimer.LoginToken = login.LoginSession.Sid;
            engine.HeartBeatTimer.Start();
            string type;
            try
            {
                type = login.ValidCurrentTSession();
            }
            catch (Exception e) when (e.Message == "testsession_exist" && (automation || password != null))
            {
                type = automation ? (auto.AgainCreateSessionType == 1 ? "TestingResumePassword" : "TestingRestartPassword")
                    : login.GetLoginTestSessionType(password);
            }
            login.LoginTestSession(type, null, automation ? auto.BindResult : null);
        }

        /// <summary>
        /// 考试服务器的服务代理
        /// </summary>
        static void RegServices(Container container)
        {
            RegService<ISettingService>(container);
            RegService<ITestSessionService>(container);
            RegService<ISeatNumberService>(container);
            RegService<ITestReplyService>(container);
            RegService<ITestLogService>(container);
            RegService<ILoginService>(container);
            RegService<IAutoTestService>(container);
            RegService<ICandidateService>(container);
            RegService<IAuthorizationTokenService>(container);
            RegService<IVersionService>(container);
            RegService<IFileTransportService>(container);
            container.Register(() => new AppVersionRequirement
            {
                AppType = ClientAppType.CLIENT_EXAM,
                Version = typeof(Program).Assembly.GetName().Version.ToString(),
                MinVersions = { { ClientAppType.SERVER, "1.0.0.0" } }
            });
        }

        /// <summary>
        /// 服务代理按当前的服务器地址创建，每个调用作用域一个
        /// </summary>
        static void RegService<T>(Container container) where T : class
        {
            container.Register(() =>
            {
                var setting = container.GetInstance<ClientSetting>();
                return ThriftClient.GetService<T>(setting.ServerHost, setting.ThriftPort);
            }, Lifestyle.Scoped);
        }
    }
}
