// Stands in for SYNETOR.CBT.Core.SignalR.Client (server push connection): a TCP line protocol instead of SignalR.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using log4net;

namespace SYNETOR.CBT.Core.SignalR.Client
{
    /// <summary>
    /// 服务器推送给本次登录会话的命令
    /// </summary>
    public interface ISignalRClientImp
    {
        /// <summary>
        /// 服务器为本会话增加了考试时间
        /// </summary>
        void AddTime();

        /// <summary>
        /// 暂停考试
        /// </summary>
        void Pause();

        /// <summary>
        /// 继续考试
        /// </summary>
        void Resume();

        /// <summary>
        /// 强制交卷
        /// </summary>
        void Commit();
    }

    /// <summary>
    /// 推送连接：连上服务器后发送一行登录令牌，此后服务器每行发送一个命令（AddTime、Pause、Resume、Commit），
    /// 在后台线程上调用ISignalRClientImp的同名方法。编码UTF-8，行以"\n"结束
    /// </summary>
    public class SignalRClient
    {
        private static ILog _log = LogManager.GetLogger(typeof(SignalRClient));
        private readonly ISignalRClientImp _imp;
        private readonly Uri _uri;
        private readonly string _loginToken;
        private TcpClient _client;

        public SignalRClient(ISignalRClientImp imp, string uri, string loginToken)
        {
            _imp = imp;
            _uri = new Uri(uri);
            _loginToken = loginToken;
        }

        /// <summary>
        /// 连接推送端口，连不上时抛出异常
        /// </summary>
        public static void CheckServer(string host, int port)
        {
            Thrift.Service.Client.ThriftClient.CheckTcp(host, port, "推送服务器");
        }

        public static string FormatSignalRURI(string host, int port)
        {
            return string.Format("http://{0}:{1}/signalr", host, port);
        }

        /// <summary>
        /// 打开推送连接，连不上时抛出异常
        /// </summary>
        public void Connect()
        {
            _client = new TcpClient(_uri.Host, _uri.Port);
            var stream = _client.GetStream();
            byte[] token = Encoding.UTF8.GetBytes(_loginToken + "\n");
            stream.Write(token, 0, token.Length);
            new Thread(() => Receive(new StreamReader(stream, Encoding.UTF8))) { IsBackground = true, Name = "SignalRClient" }.Start();
        }

        private void Receive(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        switch (line.Trim())
                        {
                            case "AddTime": _imp.AddTime(); break;
                            case "Pause": _imp.Pause(); break;
                            case "Resume": _imp.Resume(); break;
                            case "Commit": _imp.Commit(); break;
                            default: _log.Warn("未知的推送命令：" + line); break;
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Error("处理推送命令出错：" + line, e);
                    }
                }
            }
            catch (IOException e)
            {
                _log.Warn("推送连接中断：" + e.Message);
            }
            _log.Debug("推送连接已关闭");
        }
    }
}
