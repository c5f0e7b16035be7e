// Stands in for SYNETOR.CBT.Core.DomainService.VersionCheckService (client/server version check).
using System;
using SYNETOR.CBT.Core.DomainModel;
using SYNETOR.CBT.Core.DomainModel.Entity;

namespace SYNETOR.CBT.Core.DomainService
{
    /// <summary>
    /// 版本检查
    /// </summary>
    public static class VersionCheckService
    {
        /// <summary>
        /// 版本相符时返回null；否则返回（版本过低的一方，其当前版本，要求的最低版本）
        /// </summary>
        public static Tuple<ClientAppType, string, string> Check(AppVersionRequirement client, AppVersionRequirement server)
        {
            string required;
            if (server.MinVersions.TryGetValue(client.AppType, out required) && new Version(client.Version) < new Version(required))
                return Tuple.Create(client.AppType, client.Version, required);
            if (client.MinVersions.TryGetValue(server.AppType, out required) && new Version(server.Version) < new Version(required))
                return Tuple.Create(server.AppType, server.Version, required);
            return null;
        }
    }
}
