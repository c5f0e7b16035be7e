// Stands in for the exam server process (it commands the client machines and is not rebuilt): hosts the services over .NET Remoting TCP and keeps the push connections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using log4net;
using SYNETOR.CBT.Core.DomainService.Interface;
using SYNETOR.CBT.Core.Thrift.Service.Client.Common;

namespace ExamServer
{
    /// <summary>
    /// 考试服务器：服务发布在 tcp://127.0.0.1:端口/接口名，推送端口上每个连接第一行为登录令牌
    /// </summary>
    public class Host : IDisposable
    {
        static ILog _log = LogManager.GetLogger(typeof(Host));

        public ExamServerState State { get; private set; }
        /// <summary>
        /// 接口 → 服务对象
        /// </summary>
        public Dictionary<Type, MarshalByRefObject> Services { get; private set; }
        TcpServerChannel _channel;
        TcpListener _push;

        public static Host Start(int thriftPort, int signalrPort, string dataDir)
        {
            var s = new ExamServerState(dataDir);
            var host = new Host
            {
                State = s,
                Services = new Dictionary<Type, MarshalByRefObject>
                {
                    { typeof(ISettingService), new SettingService(s) }, { typeof(ICandidateService), new CandidateService(s) },
                    { typeof(ILoginService), new LoginService(s) }, { typeof(ITestSessionService), new TestSessionService(s) },
                    { typeof(IAuthorizationTokenService), new AuthorizationTokenService(s) }, { typeof(ITestReplyService), new TestReplyService(s) },
                    { typeof(ITestLogService), new TestLogService(s) }, { typeof(ISeatNumberService), new SeatNumberService(s) },
                    { typeof(IAutoTestService), new AutoTestService(s) }, { typeof(IVersionService), new VersionService(s) },
                    { typeof(IFileTransportService), new FileService(s) }
                }
            };
            var props = new Hashtable { { "name", "ExamServer" + thriftPort }, { "port", thriftPort }, { "bindTo", "127.0.0.1" } };
            host._channel = new TcpServerChannel(props, new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full });
            ChannelServices.RegisterChannel(host._channel, false);
            foreach (var kv in host.Services)
                RemotingServices.Marshal(kv.Value, kv.Key.Name, kv.Key);
            host._push = new TcpListener(IPAddress.Loopback, signalrPort);
            host._push.Start();
            new Thread(host.AcceptPushes) { IsBackground = true, Name = "Push" }.Start();
            _log.InfoFormat("考试服务器：服务端口{0}，推送端口{1}，数据{2}", thriftPort, signalrPort, s.DataDir);
            return host;
        }

        void AcceptPushes()
        {
            try
            {
                while (true)
                {
                    var client = _push.AcceptTcpClient();
                    new Thread(() => State.AcceptPush(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// 控制台命令，推送给考生当前会话的登录：AddTime 考生代码 秒数（先记入会话）| Pause 考生代码 | Resume 考生代码 | Commit 考生代码
        /// </summary>
        public string Command(string line)
        {
            var p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length < 2 || Array.IndexOf(new[] { "AddTime", "Pause", "Resume", "Commit" }, p[0]) < 0 || (p[0] == "AddTime" && p.Length < 3))
                return "命令：AddTime 考生代码 秒数 | Pause 考生代码 | Resume 考生代码 | Commit 考生代码";
            string token;
            lock (State.Sync)
                State.CurrentSessions.TryGetValue(p[1], out token);
            if (token == null) return "没有考试会话：" + p[1];
            if (p[0] == "AddTime")
                ((ITestSessionService)Services[typeof(ITestSessionService)]).AddTime(token, int.Parse(p[2]), false);
            return State.Push(token, p[0]) ? "已推送" : "推送连接未建立";
        }

        public void Dispose()
        {
            foreach (var service in Services.Values)
                RemotingServices.Disconnect(service);
            ChannelServices.UnregisterChannel(_channel);
            _push.Stop();
        }

        /// <summary>
        /// ExamServer.exe [--thrift-port N] [--signalr-port M] [--data 数据文件夹]；之后从标准输入读控制台命令
        /// </summary>
        static int Main(string[] args)
        {
            log4net.Config.BasicConfigurator.Configure();
            int thrift = 17090, signalr = 17091;
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "ExamServer", "data");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--thrift-port") thrift = int.Parse(args[i + 1]);
                else if (args[i] == "--signalr-port") signalr = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
                else { Console.Error.WriteLine("ExamServer.exe [--thrift-port N] [--signalr-port M] [--data DIR]"); return 2; }
            }
            var host = Start(thrift, signalr, data);
            string line;
            while ((line = Console.ReadLine()) != null)
                Console.WriteLine(host.Command(line));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
