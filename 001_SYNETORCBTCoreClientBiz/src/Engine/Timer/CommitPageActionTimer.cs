using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.CBT.Core.DomainService;
using SYNETOR.CBT.Core.DomainService.Interface;
using System.Collections.Generic;
using System.Linq;

namespace SYNETOR.CBT.Core.ClientBiz.Engine.Timer
{
	/// <summary>
	/// 提交页面停留记录计时器
	/// </summary>
	/// <remarks>
	/// 每次循环先把当前页（PageSeq）的停留时间累加到PageActionCache，再把与上次提交不同的记录提交到服务器。
	/// </remarks>
	public class CommitPageActionTimer : AbstractLoopActionTimer
	{
		private ServiceInvoke serviceInvoke;
		private PageActionCache pageActionCache;
		private Dictionary<int, PageAction> _committedPageActions = new Dictionary<int, PageAction>();

		/// <summary>
		/// 当前页
		/// </summary>
		public int PageSeq { get; set; }

		/// <summary>
		/// 已提交的页面记录
		/// </summary>
		public List<PageAction> CommittedPageActions => _committedPageActions.Values.ToList();

		/// <summary>
		/// Commits every 30000 ms.
		/// </summary>
		public CommitPageActionTimer(ServiceInvoke serviceInvoke, PageActionCache pageActionCache) : base(30000)
		{
			this.serviceInvoke = serviceInvoke;
			this.pageActionCache = pageActionCache;
			_syncAction = DoCommit;
		}

		/// <summary>
		/// pageActions为服务器已保存的记录（新会话为空）
		/// </summary>
		public void Initialize(int pageCount, List<PageAction> pageActions)
		{
			_committedPageActions = (pageActions ?? new List<PageAction>()).Where(x => x.PageSeq >= 1 && x.PageSeq <= pageCount)
				.GroupBy(x => x.PageSeq).ToDictionary(x => x.Key, x => x.First());
		}

		private void DoCommit()
		{
			pageActionCache.UpdateDuration(PageSeq);
			PageAction committed;
			var changed = pageActionCache.GetPageActions()
				.Where(x => !_committedPageActions.TryGetValue(x.PageSeq, out committed) || committed.Duration != x.Duration).ToList();
			if (changed.Count == 0)
				return;
			if (log.IsDebugEnabled)
				log.Debug($"准备提交{changed.Count}个页面记录");
			serviceInvoke.Invoke<ITestReplyService>(x => x.SavePageActions(changed));
			foreach (var x in changed)
				_committedPageActions[x.PageSeq] = x;
		}
	}
}
