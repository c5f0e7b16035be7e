using SYNETOR.CBT.Core.ClientBiz.Utils;
using SYNETOR.Infrastructure.Rsync;
using System.IO;
using System.Linq;

namespace SYNETOR.CBT.Core.ClientBiz.Engine.Timer
{
	using Exception = System.Exception;

	/// <summary>
	/// 上传考生文件夹计时器
	/// </summary>
	/// <remarks>
	/// 每次循环按需保存文件属性（FileAttrProcessor），再用rsync把考生文件夹上传到文件服务器；
	/// 没有RsyncClient（已分离）时不上传。
	/// </remarks>
	public class RsyncUploadTimer : AbstractLoopActionTimer
	{
		/// <summary>
		/// 考生文件夹的最大文件数，0不限制；超过时不上传并报告错误
		/// </summary>
		public int MaxCount { get; set; }

		/// <summary>
		/// 考生文件夹的最大总字节数，0不限制；超过时不上传并报告错误
		/// </summary>
		public int MaxLength { get; set; }

		/// <summary>
		/// 单个文件的最大字节数，0不限制；更大的文件不上传
		/// </summary>
		public int MaxFileLength { get; set; }

		/// <summary>
		/// 考生文件夹
		/// </summary>
		public string RootDir { get; set; }

		/// <summary>
		/// 文件属性是否加密保存
		/// </summary>
		public bool EncryptFlag { get; set; }

		/// <summary>
		/// 文件属性的保存文件
		/// </summary>
		public string SaveFileName { get; set; }

		/// <summary>
		/// 是否保存文件属性
		/// </summary>
		public bool SaveFileAttrFlag { get; set; }

		public RsyncClient RsyncClient { get; set; }

		/// <summary>
		/// Uploads every 60000 ms.
		/// </summary>
		public RsyncUploadTimer() : base(60000)
		{
			_syncAction = DoUpload;
		}

		private void DoUpload()
		{
			if (SaveFileAttrFlag)
				FileAttrProcessor.Save(RootDir, SaveFileName, EncryptFlag);

			var rsyncClient = RsyncClient;
			if (rsyncClient == null)
				return;

			if (MaxCount > 0 || MaxLength > 0)
			{
				var files = new DirectoryInfo(RootDir).EnumerateFiles("*", SearchOption.AllDirectories).ToList();
				if (MaxCount > 0 && files.Count > MaxCount)
					throw new Exception($"考生文件夹有{files.Count}个文件，超过{MaxCount}个，未上传。");
				long length = files.Sum(x => x.Length);
				if (MaxLength > 0 && length > MaxLength)
					throw new Exception($"考生文件夹共{length}字节，超过{MaxLength}字节，未上传。");
			}

			string options = " -avq --delete --force  --exclude=*.ncb " + (MaxFileLength > 0 ? $"--max-size={MaxFileLength} " : "");
			RsyncResult result = rsyncClient.Upload(30, null, null, options);
			if (result.IsError())
				throw new RsyncException(result);
		}
	}
}
