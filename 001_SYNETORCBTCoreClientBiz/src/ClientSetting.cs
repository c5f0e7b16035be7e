/*
 * Holds the client's connection settings and its exam flags. Host and port values come from
 * appSettings, read by the constructor. The exam flags come from the server's ISettingService,
 * fetched when Load is called. Load must run before Value or any flag is read, because _cache
 * stays null until then. CheckTestServer and CheckFileServer probe the servers, and an optional
 * host argument replaces the configured host for that call only. SaveServerSetting writes the two
 * host values back to the executable's config file and refreshes appSettings, so a later
 * InitServerSetting reads the new hosts.
 */
using SYNETOR.CBT.Core.DomainModel;
using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.CBT.Core.DomainModel.Enum;
using SYNETOR.CBT.Core.DomainService;
using SYNETOR.CBT.Core.DomainService.Interface;
using SYNETOR.CBT.Core.SignalR.Client;
using SYNETOR.CBT.Core.Thrift.Service.Client;
using SYNETOR.Infrastructure.DynamicArguments;
using SYNETOR.Infrastructure.Json;
using SYNETOR.Infrastructure.OS;
using SYNETOR.Infrastructure.Rsync;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;

namespace SYNETOR.CBT.Core.ClientBiz
{
    public class ClientSetting
    {
        #region Consturctor
        public ClientSetting(ServiceInvoke serviceInvoke)
        {
            _serviceInvoke = serviceInvoke;
            InitServerSetting();
        }

        private ServiceInvoke _serviceInvoke;
        /// <summary>
        /// Settings returned by the server for the keys Load asks for; it is null until Load has
        /// run.
        /// </summary>
        private NameValueCollection _cache;
        #endregion

        #region Server Setting
        public string ServerHost { get; set; }
        public int ThriftPort { get; set; }
        public int SignalRPort { get; set; }

        public string FileServerHost { get; set; }
        public int FileServerRsyncPort { get; set; }
        #endregion

        #region Server Setting Management
        /// <summary>
        /// 从app.config或ServerSetting.config加载信息
        /// </summary>
        internal void InitServerSetting()
        {
            ServerHost = ConfigurationManager.AppSettings["ServerHost"];
            // Convert.ToInt32 turns a missing key (null) into 0, and throws FormatException on
            // non-numeric text.
            ThriftPort = Convert.ToInt32(ConfigurationManager.AppSettings["ThriftPort"]);
            SignalRPort = Convert.ToInt32(ConfigurationManager.AppSettings["SignalRPort"]);

            FileServerHost = ConfigurationManager.AppSettings["FileServerHost"];
            FileServerRsyncPort = Convert.ToInt32(ConfigurationManager.AppSettings["FileServerRsyncPort"]);
        }

        public void CheckTestServer(string testServerHost=null)
        {
            // The override host applies to both the Thrift and the SignalR checks, while the ports
            // always come from config.
            ThriftClient.CheckServer(testServerHost??ServerHost, ThriftPort);
            SignalRClient.CheckServer(testServerHost ?? ServerHost,SignalRPort);
        }

        public void CheckFileServer(string clientRsyncPath, string fileServerHost = null)
        {
            // An rsync result flagged as an error is raised as an RsyncException that carries the
            // result.
            RsyncResult result = RsyncClient.CheckServer(clientRsyncPath, fileServerHost ?? FileServerHost, FileServerRsyncPort);
            if (result.IsError())
                throw (new RsyncException(result));
        }

        public void SaveServerSetting()
        {
            // Only the two host keys are written, so the ports are not saved. Both keys must
            // already exist in the config file, or the indexer returns null and setting Value
            // fails.
            System.Configuration.Configuration cfg = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            cfg.AppSettings.Settings["ServerHost"].Value = ServerHost;
            cfg.AppSettings.Settings["FileServerHost"].Value = FileServerHost;
            cfg.Save(ConfigurationSaveMode.Modified);
            // Without this refresh, ConfigurationManager.AppSettings would keep returning the
            // cached values until the program restarts.
            ConfigurationManager.RefreshSection("appSettings");
        }
        #endregion

        #region Exam Setting
        /// <summary>
        /// 工程名
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// 进入 Win 系统部分操作
        /// true 学生进行计算机文件操作
        /// false 学生进行指定文件操作 并且计分
        /// </summary>
        public bool EnterWinOsPart { get; set; }
                
        /// <summary>
        /// 天正题，工具集选题
        /// </summary>
        public bool EnterChoicePart { get; set; }

        /// <summary>
        /// 是否加载
        /// </summary>
        public bool Loaded { get; private set; }
        /// <summary>
        /// 是否需要退出密码
        /// </summary>
        public bool RequireExitPassword { get; private set; }
        /// <summary>
        /// 是否需要强制标记错误密码
        /// </summary>
        public bool RequireMarkErrorPassword { get; private set; }
        /// <summary>
        /// 监考模式
        /// </summary>
        public TestModeEnum? TestMode { get; private set; }
        /// <summary>
        /// 开发模式
        /// </summary>
        public bool DevMode { get; private set; }
        /// <summary>
        /// 环境检测模式
        /// </summary>
        public bool TestingEnvDetModeOption { get; private set; }
        /// <summary>
        /// 拍照监考模式
        /// </summary>
        public bool TestingPhotoModeOption { get; private set; }

        public string Value(string key)
        {
            // The key check uses exact, case-sensitive matching, although NameValueCollection
            // lookups ignore case. For example, "devmode" returns null even when "DevMode" is
            // cached. Keys the server did not return also give null.
            if (!Array.Exists(_cache.AllKeys, x => x.Equals(key)))
                return null;
            return _cache.Get(key);
        }

        #endregion

        /// <summary>
        /// 加载SystemSettings表中的设置值
        /// </summary>
        public void Load()
        {
            // The four password keys are cached here but not converted to properties; callers read
            // them through Value.
            List<string> keys = new List<string> { "DevMode", "RequireExitPassword", "RequireMarkErrorPassword","TestMode",
                "TestingResumePassword", "TestingRestartPassword", "TestingExitPassword", "TestingTimingAddPassword",
                "TestingPhotoModeOption", "TestingEnvDetModeOption"
            };

            
            // The cache and TestMode are both filled inside a single service call.
            _serviceInvoke.Invoke<ISettingService>(x =>
                {
                    _cache = x.Values(keys);
                    TestMode = x.GetTestMode();
                });
            // Loaded is set only after the service call has returned.
            Loaded = true;
            // DevMode is true only for exactly "1", so a missing value gives false, unlike
            // ConvertBoolean, which defaults missing values to true.
            DevMode = Value("DevMode") == "1";
            RequireExitPassword = ConvertBoolean("RequireExitPassword");
            RequireMarkErrorPassword = ConvertBoolean("RequireMarkErrorPassword");
            TestingPhotoModeOption = ConvertBoolean("TestingPhotoModeOption");
            TestingEnvDetModeOption = ConvertBoolean("TestingEnvDetModeOption");
        }

        /// <summary>
        /// Returns true for "1", and also for a null or empty value while defaultvalue is true. So
        /// "1" gives true, "0" gives false and a missing key gives true, but with defaultvalue
        /// false a missing key gives false.
        /// </summary>
        private bool ConvertBoolean(string key, bool defaultvalue = true)
        {
            string keyvalue = Value(key);
            return "1".Equals(keyvalue) ||
                   (defaultvalue && string.IsNullOrEmpty(keyvalue));
        }
    }
}
