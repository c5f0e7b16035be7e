// Stands in for SYNETOR.Infrastructure.Rsync (rsync client library): runs the rsync program against rsync://host:port/module/.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SYNETOR.Infrastructure.Rsync
{
    /// <summary>
    /// rsync服务器地址
    /// </summary>
    public class RsyncServerInfo
    {
        public RsyncServerInfo(string address, int port)
        {
            Address = address;
            Port = port;
        }

        public string Address { get; private set; }
        public int Port { get; private set; }
    }

    /// <summary>
    /// rsync服务模块及其账号、密码（可为空）
    /// </summary>
    public class RsyncServiceModuleInfo
    {
        public RsyncServiceModuleInfo(string moduleName, string account, string password)
        {
            ModuleName = moduleName;
            Account = account;
            Password = password;
        }

        public string ModuleName { get; private set; }
        public string Account { get; private set; }
        public string Password { get; private set; }
    }

    /// <summary>
    /// rsync执行结果：ErrorCode为rsync的退出码（0为成功，-1为未能运行）
    /// </summary>
    public class RsyncResult
    {
        public RsyncResult(int errorCode, string message)
        {
            ErrorCode = errorCode;
            Message = message;
        }

        public int ErrorCode { get; private set; }
        public string Message { get; private set; }

        public bool IsError()
        {
            return ErrorCode != 0;
        }
    }

    /// <summary>
    /// rsync执行失败
    /// </summary>
    public class RsyncException : Exception
    {
        public RsyncException(RsyncResult result)
            : base(string.Format("rsync错误代码:{0},错误信息:{1}", result.ErrorCode, result.Message))
        {
            Result = result;
        }

        public RsyncResult Result { get; private set; }
    }

    /// <summary>
    /// rsync客户端：本地根文件夹与服务器 rsync://host:port/module/remoteSubPath 之间同步。路径中的'\'按'/'处理
    /// </summary>
    public class RsyncClient
    {
        private readonly string _exe;
        private readonly RsyncServerInfo _server;
        private readonly RsyncServiceModuleInfo _module;
        private readonly string _localRoot;
        private readonly string _remoteSubPath;

        /// <param name="rsyncExeFullPath">rsync程序，或其所在文件夹；都找不到时用PATH中的rsync</param>
        public RsyncClient(string rsyncExeFullPath, RsyncServerInfo server, RsyncServiceModuleInfo module, string localRoot, string remoteSubPath)
        {
            _exe = ResolveExe(rsyncExeFullPath);
            _server = server;
            _module = module;
            _localRoot = localRoot;
            _remoteSubPath = remoteSubPath;
        }

        /// <summary>
        /// 上传本地根文件夹（或其子文件夹）到服务器
        /// </summary>
        /// <param name="timeout">I/O超时秒数，小于等于0为不限</param>
        /// <param name="localSubPath">本地根下的子路径，空为根</param>
        /// <param name="remoteSubPath">服务器子路径下的子路径，空为该子路径</param>
        /// <param name="args">rsync参数，如" -avq --delete"</param>
        public RsyncResult Upload(int timeout, string localSubPath, string remoteSubPath, string args)
        {
            return Run(_exe, Options(args, timeout), LocalPath(localSubPath), RemoteUrl(remoteSubPath), _module.Password);
        }

        /// <summary>
        /// 从服务器下载到本地根文件夹（或其子文件夹）
        /// </summary>
        public RsyncResult Download(int timeout, string localSubPath, string remoteSubPath, string args)
        {
            return Run(_exe, Options(args, timeout), RemoteUrl(remoteSubPath), LocalPath(localSubPath), _module.Password);
        }

        /// <summary>
        /// 检查rsync服务器：列出服务器的模块，连接不上时返回错误结果
        /// </summary>
        public static RsyncResult CheckServer(string clientRsyncPath, string host, int port)
        {
            return Run(ResolveExe(clientRsyncPath), Options(null, 10), string.Format("rsync://{0}:{1}/", host, port), null, null);
        }

        private static string Options(string args, int timeout)
        {
            return (args ?? string.Empty).Trim() + (timeout > 0 ? string.Format(" --timeout={0} --contimeout={0}", timeout) : string.Empty);
        }

        private string LocalPath(string subPath)
        {
            return Slash(Combine(_localRoot, subPath));
        }

        private string RemoteUrl(string subPath)
        {
            string account = string.IsNullOrEmpty(_module.Account) ? string.Empty : _module.Account + "@";
            return Slash(string.Format("rsync://{0}{1}:{2}/{3}/{4}", account, _server.Address, _server.Port, _module.ModuleName, Combine(_remoteSubPath, subPath)));
        }

        private static string Combine(string root, string subPath)
        {
            root = Slash(root ?? string.Empty);
            if (root.Length > 0 && !root.EndsWith("/"))
                root += "/";
            if (string.IsNullOrEmpty(subPath))
                return root;
            subPath = Slash(subPath).TrimStart('/');
            return subPath.EndsWith("/") ? root + subPath : root + subPath + "/";
        }

        private static string Slash(string path)
        {
            return path.Replace('\\', '/');
        }

        private static string ResolveExe(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                path = Slash(path).Replace('/', Path.DirectorySeparatorChar);
                if (File.Exists(path))
                    return path;
                string inDir = Path.Combine(path, "rsync");
                if (File.Exists(inDir))
                    return inDir;
            }
            return "rsync";
        }

        private static RsyncResult Run(string exe, string options, string source, string target, string password)
        {
            var psi = new ProcessStartInfo(exe, string.Format("{0} \"{1}\"{2}", options, source, target == null ? string.Empty : " \"" + target + "\""))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };
            if (!string.IsNullOrEmpty(password))
                psi.EnvironmentVariables["RSYNC_PASSWORD"] = password;
            try
            {
                using (var p = Process.Start(psi))
                {
                    var output = p.StandardOutput.ReadToEndAsync();
                    string error = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    return new RsyncResult(p.ExitCode, p.ExitCode == 0 ? output.Result.Trim() : (error + output.Result).Trim());
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                return new RsyncResult(-1, e.Message);
            }
        }
    }
}
