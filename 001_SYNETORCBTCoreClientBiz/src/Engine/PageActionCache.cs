using SYNETOR.CBT.Core.DomainModel.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYNETOR.CBT.Core.ClientBiz.Engine
{
    /// <summary>
    /// 页面停留记录：每页一条，累计在该页停留的秒数。恢复考试时从服务器保存的记录继续累计。
    /// </summary>
    public class PageActionCache
    {
        private readonly object _sync = new object();
        private Dictionary<int, PageAction> _pageActions = new Dictionary<int, PageAction>();
        private int? _currentPageSeq;
        private DateTime _enterTime;

        /// <summary>
        /// 为1..pageCount每页建立记录，pageActions为服务器已保存的记录（新会话为空）
        /// </summary>
        public void Initialize(string testPaperSid, int pageCount, List<PageAction> pageActions)
        {
            lock (_sync)
            {
                _pageActions.Clear();
                _currentPageSeq = null;
                for (int seq = 1; seq <= pageCount; seq++)
                {
                    var saved = pageActions?.FirstOrDefault(x => x.PageSeq == seq);
                    _pageActions[seq] = new PageAction { TestPaperSid = testPaperSid, PageSeq = seq, Duration = saved == null ? 0 : saved.Duration };
                }
            }
        }

        /// <summary>
        /// 进入页面，开始计时
        /// </summary>
        public void EnterPage(int pageSeq)
        {
            lock (_sync)
            {
                _currentPageSeq = pageSeq;
                _enterTime = DateTime.Now;
            }
        }

        /// <summary>
        /// 把进入（或上次更新）以来的整秒数累加到该页；不是当前页时不变，所以可重复调用
        /// </summary>
        public void UpdateDuration(int pageSeq)
        {
            lock (_sync)
            {
                PageAction pageAction;
                if (_currentPageSeq != pageSeq || !_pageActions.TryGetValue(pageSeq, out pageAction))
                    return;
                int seconds = (int)(DateTime.Now - _enterTime).TotalSeconds;
                pageAction.Duration += seconds;
                // The remainder below one second carries over to the next update.
                _enterTime = _enterTime.AddSeconds(seconds);
            }
        }

        /// <summary>
        /// 各页记录的副本
        /// </summary>
        public List<PageAction> GetPageActions()
        {
            lock (_sync)
            {
                return _pageActions.Values.Select(x => new PageAction { TestPaperSid = x.TestPaperSid, PageSeq = x.PageSeq, Duration = x.Duration }).ToList();
            }
        }
    }
}
