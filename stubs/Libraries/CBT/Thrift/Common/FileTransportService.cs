// Stands in for SYNETOR.CBT.Core.Thrift.Service.Client.Common (version and file transfer clients), over the exam server's remote IVersionService and IFileTransportService.
using System;
using System.IO;
using System.Threading;
using SYNETOR.CBT.Core.DomainModel;
using SYNETOR.CBT.Core.DomainModel.Entity;

namespace SYNETOR.CBT.Core.Thrift.Service.Client.Common
{
    /// <summary>
    /// 服务器版本服务（远程名IVersionService）
    /// </summary>
    public interface IVersionService
    {
        AppVersionRequirement GetVersionRequirement();
    }

    /// <summary>
    /// 服务器文件服务（远程名IFileTransportService）
    /// </summary>
    public interface IFileTransportService
    {
        /// <summary>
        /// 服务器上该类程序最新安装包的路径，没有时为null
        /// </summary>
        string GetFilePathInServer(ClientAppType type);
        long GetFileLength(string remotePath);
        /// <summary>
        /// 从offset起读最多count字节，到文件尾时返回的数组较短
        /// </summary>
        byte[] ReadFile(string remotePath, long offset, int count);
    }

    /// <summary>
    /// 版本检查客户端
    /// </summary>
    public class VersionCheckService
    {
        private readonly IVersionService _service;

        public VersionCheckService(IVersionService service)
        {
            _service = service;
        }

        /// <summary>
        /// 服务器的版本要求
        /// </summary>
        public AppVersionRequirement ServerVersionRequirement
        {
            get { return _service.GetVersionRequirement(); }
        }
    }

    /// <summary>
    /// 文件传输客户端
    /// </summary>
    public class FileTransportService
    {
        private const int BlockSize = 64 * 1024;
        private readonly IFileTransportService _service;

        public FileTransportService(IFileTransportService service)
        {
            _service = service;
        }

        public string GetFilePathInServer(ClientAppType type)
        {
            return _service.GetFilePathInServer(type);
        }

        /// <summary>
        /// 分块下载服务器文件到本地（覆盖），showProcess报告百分比；取消时删除未下完的文件并抛出OperationCanceledException
        /// </summary>
        public void DownCommonFile(string remotePath, string localPath, Action<int> showProcess, CancellationToken cancellationToken)
        {
            long length = _service.GetFileLength(remotePath);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localPath)));
            try
            {
                using (var file = new FileStream(localPath, FileMode.Create, FileAccess.Write))
                {
                    while (file.Length < length)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        byte[] block = _service.ReadFile(remotePath, file.Length, BlockSize);
                        if (block.Length == 0)
                            throw new IOException("服务器文件在下载中变短：" + remotePath);
                        file.Write(block, 0, block.Length);
                        if (showProcess != null)
                            showProcess((int)(file.Length * 100 / length));
                    }
                }
            }
            catch (OperationCanceledException)
            {
                File.Delete(localPath);
                throw;
            }
        }
    }
}
