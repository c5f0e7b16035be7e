using SYNETOR.CBT.Core.ClientBiz.Browser;
using System.Threading.Tasks;

namespace SYNETOR.CBT.Core.ClientBiz.Engine.Timer
{
	/// <summary>
	/// 从页面同步作答的计时器
	/// </summary>
	/// <remarks>
	/// 每次循环从当前页面读取焦点和各交互的作答，作答有变化时由页面发出ReplyChanged通知。
	/// </remarks>
	public class SyncReplyFromViewTimer : AbstractLoopActionTimer
	{
		/// <summary>
		/// 当前显示试卷页面的浏览器，为空时不同步
		/// </summary>
		public PaperPageWebkit Browser { get; set; }

		/// <summary>
		/// Syncs every 1000 ms, so focus tracking and the navigator follow the page closely.
		/// </summary>
		public SyncReplyFromViewTimer() : base(1000)
		{
			_asyncAction = () =>
			{
				var browser = Browser;
				return browser == null ? Task.CompletedTask : browser.SyncReply();
			};
		}
	}
}
