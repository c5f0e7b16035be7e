using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExamServer;
using SimpleInjector;
using SimpleInjector.Extensions.ExecutionContextScoping;
using SYNETOR.CBT.Core.ClientBiz;
using SYNETOR.CBT.Core.ClientBiz.Engine;
using SYNETOR.CBT.Core.Thrift.Service.Client;

namespace Tests.Server
{
    /// <summary>
    /// The exam server stand-in and the rsync daemon on free loopback ports, over a copy of stubs/ExamServer/data, and
    /// client machines: the client's container joined to the server the way the start (Client/Program.cs) joins it.
    /// </summary>
    public class ServerKit : IDisposable
    {
        /// <summary>
        /// Default candidate code for Login and StartNew.
        /// </summary>
        public const string Code = "2024010001";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "cbt-server-" + Guid.NewGuid().ToString("N"));
        public readonly int ThriftPort, PushPort;
        /// <summary>
        /// Not readonly: StartRsync moves the daemon to another port when it cannot bind.
        /// </summary>
        public int RsyncPort;
        public Host Host;
        public ExamServerState State { get { return Host.State; } }
        Process _rsync;
        readonly List<Container> _clients = new List<Container>();

        public ServerKit(Action<string> editData = null)
        {
            string data = Path.Combine(Dir, "data");
            // All three ports are taken together, so they are distinct.
            var ports = FreePorts(3);
            ThriftPort = ports[0]; PushPort = ports[1]; RsyncPort = ports[2];
            // Each kit edits its own copy of the data. editData runs before Host starts, so the
            // server starts with the edited data.
            Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "ExamServer", "data"), data);
            if (editData != null) editData(data);
            Host = Host.Start(ThriftPort, PushPort, data);
            StartRsync();
        }

        /// <summary>
        /// rsync --daemon with stubs/rsyncd.conf, its secrets (mode 600) from the server's settings, as stubs/servers.sh starts it;
        /// up when it greets, on another port when it could not bind.
        /// </summary>
        void StartRsync()
        {
            string root = Path.Combine(Dir, "rsync");
            Directory.CreateDirectory(Path.Combine(root, "files"));
            string secrets = Path.Combine(root, "rsyncd.secrets");
            // One account:password line, taken from the server's settings, so clients sign in with
            // the same values.
            File.WriteAllText(secrets, State.Settings["FileRsyncModuleAccount"] + ":" + State.Settings["FileRsyncModulePassword"] + "\n");
            // With its default strict modes, rsync rejects a secrets file that others can read.
            Process.Start("chmod", "600 " + secrets).WaitForExit();
            // Up to 200 tries, 50 ms apart (about 10 s). If the daemon never greets, the loop ends
            // without an error.
            for (int i = 0; i < 200 && !Greets(RsyncPort); i++)
            {
                // A daemon that has exited is replaced on a fresh port.
                if (_rsync != null && _rsync.HasExited)
                {
                    _rsync = null;
                    RsyncPort = FreePorts(1)[0];
                }
                if (_rsync == null)
                {
                    // --no-detach keeps the daemon as this child process, so HasExited and Kill
                    // apply to it.
                    var psi = new ProcessStartInfo("rsync", string.Format("--daemon --no-detach --config={0} --address=127.0.0.1 --port={1}",
                        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "rsyncd.conf"), RsyncPort)) { UseShellExecute = false };
                    // The daemon gets its module root and uid only through its environment.
                    psi.EnvironmentVariables["CBT_RSYNC_ROOT"] = root;
                    psi.EnvironmentVariables["CBT_RSYNC_UID"] = "0";
                    _rsync = Process.Start(psi);
                }
                Thread.Sleep(50);
            }
        }

        public void StopServers()
        {
            // rsync is stopped before the host. Both calls are guarded, so a second StopServers is
            // harmless.
            if (_rsync != null && !_rsync.HasExited) { _rsync.Kill(); _rsync.WaitForExit(); }
            if (Host != null) Host.Dispose();
            Host = null;
        }

        /// <summary>The server's copy of the candidate's folder.</summary>
        public string ServerFolder(string code) { return Path.Combine(Dir, "rsync", "files", code); }

        /// <summary>
        /// A client machine: ContainerHelper's registrations, the services as remote proxies, the server settings that
        /// App.config gives and ClientSetting.Load; then the values the start sets on TestEngine (gaps B1/B7).
        /// </summary>
        public Container Client()
        {
            var c = new Container();
            // The service proxies are Scoped, so resolving them needs an execution context scope.
            c.Options.DefaultScopedLifestyle = new ExecutionContextScopeLifestyle();
            ContainerHelper.RegClientBizObject(c);
            foreach (var type in Host.Services.Keys)
            {
                var proxy = typeof(ThriftClient).GetMethod("GetService").MakeGenericMethod(type);
                // Each resolve opens a new proxy through ThriftClient.GetService<T> on the
                // loopback port.
                c.Register(type, () => proxy.Invoke(null, new object[] { "127.0.0.1", ThriftPort }), Lifestyle.Scoped);
            }
            var setting = c.GetInstance<ClientSetting>();
            setting.ServerHost = setting.FileServerHost = "127.0.0.1";
            setting.ThriftPort = ThriftPort;
            setting.SignalRPort = PushPort;
            setting.FileServerRsyncPort = RsyncPort;
            // The server fields are set before Load, as the start sets them.
            setting.Load();
            // App.config's ReplyPath, PagePath and ResourcePath, one set per machine.
            var paths = c.GetInstance<ClientPathDefine>();
            // The folder is numbered by the clients already made, read before Add, so each machine
            // has its own folders.
            string machine = Path.Combine(Dir, "client" + _clients.Count);
            foreach (var name in new[] { "ReplyPath", "PagePath", "ResourcePath" })
                typeof(ClientPathDefine).GetProperty(name).SetValue(paths, Path.Combine(machine, name));
            var engine = c.GetInstance<TestEngine>();
            engine.PaperPagePath = paths.PagePath;
            engine.PaperResourcePath = paths.ResourcePath;
            engine.RsyncExeFullPath = paths.FileClientRsyncPath;
            engine.RsyncServerAddress = setting.FileServerHost;
            engine.RsyncServerPort = setting.FileServerRsyncPort;
            // A short commit interval, so uploads happen within a test's waits.
            engine.CommitCandidateReplyTimer.Interval = 200;
            _clients.Add(c);
            return c;
        }

        /// <summary>Candidate login (Program.Login): candidate, login session, heartbeat token.</summary>
        public static LoginEngine Login(Container c, string code = Code)
        {
            var login = c.GetInstance<LoginEngine>();
            login.InitTestCandidateInfo(code);
            login.LoginLSession();
            // The heartbeat token is the login session id.
            c.GetInstance<TestEngine>().HeartBeatTimer.LoginToken = login.LoginSession.Sid;
            return login;
        }

        /// <summary>A new client machine whose candidate starts a new test, as the start does after login.</summary>
        public TestEngine StartNew(string code = Code)
        {
            var c = Client();
            var login = Login(c, code);
            login.LoginTestSession(login.ValidCurrentTSession());
            return Start(c, login);
        }

        public static TestEngine Start(Container c, LoginEngine login)
        {
            var engine = c.GetInstance<TestEngine>();
            login.BeforeTesting(true, new string[0]);
            // Every interaction is set as a file-operation interaction before Start.
            engine.SetCurrentFileOperationInteractions(engine.Paper.Interactions.Select(x => x.Value));
            engine.Start();
            engine.TestClock.Start();
            // The bounds read the interactions' pages, which Start creates.
            var seqs = engine.Paper.Interactions.Select(x => x.Value.ViewSeq).ToList();
            engine.MinInteractionViewSeq = seqs.Min();
            engine.MaxInteractionViewSeq = seqs.Max();
            return engine;
        }

        public void Dispose()
        {
            // Timers stop first. Exceptions are swallowed so one client cannot stop the cleanup of
            // the rest.
            foreach (var engine in _clients.Select(x => x.GetInstance<TestEngine>()))
                try { engine.HeartBeatTimer.Stop(); engine.StopTimer(); } catch (Exception) { }
            StopServers();
            // A folder that is still held is left behind rather than failing Dispose.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        /// <summary>The rsync daemon's own answer: its greeting.</summary>
        static bool Greets(int port)
        {
            try
            {
                // ReceiveTimeout bounds ReadLine to 1 s. A refused connection, a timeout or no
                // line all count as not greeting.
                using (var c = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 1000 })
                    return (new StreamReader(c.GetStream()).ReadLine() ?? "").StartsWith("@RSYNCD:");
            }
            catch (Exception) { return false; }
        }

        /// <summary>Distinct free ports: the listeners are all open before any is closed.</summary>
        static int[] FreePorts(int count)
        {
            // Port 0 lets the system choose. Another process can still take a port after it is
            // closed; StartRsync's retry covers the rsync port.
            var listeners = Enumerable.Range(0, count).Select(x => new TcpListener(IPAddress.Loopback, 0)).ToList();
            listeners.ForEach(x => x.Start());
            var ports = listeners.Select(x => ((IPEndPoint)x.LocalEndpoint).Port).ToArray();
            listeners.ForEach(x => x.Stop());
            return ports;
        }

        static void Copy(string from, string to)
        {
            foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // The relative path assumes the source has no trailing separator.
                string target = Path.Combine(to, f.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(f, target);
            }
        }
    }
}
