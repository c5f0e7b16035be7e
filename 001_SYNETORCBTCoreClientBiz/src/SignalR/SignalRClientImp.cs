using log4net;
using SYNETOR.CBT.Core.ClientBiz.Engine;
using SYNETOR.CBT.Core.SignalR.Client;
using System.Threading;
using System.Windows.Forms;

namespace SYNETOR.CBT.Core.ClientBiz.SignalR
{
    /// <summary>
    /// 处理服务器推送给本次登录会话的命令：延时、暂停、继续、强制交卷。命令在推送连接的后台线程上执行。
    /// </summary>
    public class SignalRClientImp : ISignalRClientImp
    {
        static ILog _log = LogManager.GetLogger(typeof(SignalRClientImp));

        private TestEngine _testEngine;
        private ClientSetting _clientSetting;
        private SynchronizationContext _uiContext;

        /// <summary>
        /// 在界面线程上创建，强制交卷后在界面线程上退出程序
        /// </summary>
        public SignalRClientImp(TestEngine testEngine, ClientSetting clientSetting)
        {
            _testEngine = testEngine;
            _clientSetting = clientSetting;
            _uiContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// 服务器增加了考试时间：以服务器的延时总量刷新考试时钟
        /// </summary>
        public void AddTime()
        {
            _log.Info("服务器延时");
            _testEngine.RefreshAddedTimeLength();
        }

        /// <summary>
        /// 暂停考试：停止考试时钟和后台时钟
        /// </summary>
        public void Pause()
        {
            _log.Info("服务器暂停考试");
            _testEngine.StopTimer();
        }

        /// <summary>
        /// 继续考试
        /// </summary>
        public void Resume()
        {
            _log.Info("服务器继续考试");
            _testEngine.StartTimer();
        }

        /// <summary>
        /// 强制交卷：提交考试；评分出错且不需要密码确认时以评分错误关闭会话；然后退出程序
        /// </summary>
        public void Commit()
        {
            _log.Info("服务器强制交卷");
            var markError = _testEngine.CommitTest();
            if (markError != null)
            {
                _log.Error("强制交卷评分出错", markError);
                if (!_clientSetting.RequireMarkErrorPassword)
                    _testEngine.CloseTestSessionOnMarkError();
            }
            _uiContext?.Post(x => Application.Exit(), null);
        }
    }
}
