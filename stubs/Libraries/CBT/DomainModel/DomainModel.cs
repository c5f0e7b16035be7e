// Stands in for SYNETOR.CBT.Core.DomainModel (exam domain model): LoginComputerInfo, AppVersionRequirement.
using System;
using System.Collections.Generic;
using SYNETOR.CBT.Core.DomainModel.Entity;

namespace SYNETOR.CBT.Core.DomainModel
{
    /// <summary>
    /// 登录计算机信息
    /// </summary>
    [Serializable]
    public class LoginComputerInfo
    {
        public string ClientIp { get; set; }
        public string ClientMac { get; set; }
        public string ClientName { get; set; }
        public ClientAppType ClientType { get; set; }
        public string ServerIp { get; set; }
        public string RsyncServer { get; set; }
    }

    /// <summary>
    /// 程序版本要求：本程序的类型和版本，以及它对其他程序要求的最低版本（如"1.2.0.0"）
    /// </summary>
    [Serializable]
    public class AppVersionRequirement
    {
        public AppVersionRequirement()
        {
            MinVersions = new Dictionary<ClientAppType, string>();
        }

        public ClientAppType AppType { get; set; }
        public string Version { get; set; }
        public Dictionary<ClientAppType, string> MinVersions { get; set; }
    }
}
