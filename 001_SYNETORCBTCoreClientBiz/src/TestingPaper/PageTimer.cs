/*
 * Read-only client view of a paper page timer that exposes its page range, time limits, name and
 * sequence, and says whether a page falls inside the timed range.
 */
namespace SYNETOR.CBT.Core.ClientBiz.TestingPaper
{
    public class PageTimer
    {
        private SYNETOR.QB.DomainModel.PaperPageTimer _timer;
        public SYNETOR.QB.DomainModel.PaperPageTimer Internal { get { return _timer; } }

        public PageTimer(SYNETOR.QB.DomainModel.PaperPageTimer timer) {
            _timer = timer;
        }

        /// <summary>
        /// 分段时间所管控的页面范围中，最大的序号
        /// </summary>
        public int MaxPageSeq {
            get {
                return _timer.MaxPageSeq;
            }
        }

        /// <summary>
        /// 分段计时的最大持续时间
        /// </summary>
        public int MaxTime {
            get {
                return _timer.MaxTime;
            }
        }

        /// <summary>
        /// 分段时间所管控的页面范围中，最小的序号
        /// </summary>
        public int MinPageSeq { get { return _timer.MinPageSeq; } }

        /// <summary>
        /// 分段计时最小时间
        /// </summary>
        public int MinTime { get { return _timer.MinTime; } }

        /// <summary>
        /// 分段计时器名称
        /// </summary>
        public string Name { get { return _timer.Name; } }

        /// <summary>
        /// 分段计时器序号
        /// </summary>
        public int Seq { get { return _timer.Seq; } }

        /// <summary>
        /// 检查计时器是否定位在指定的页面上
        /// </summary>
        /// <param name="pageSeq"></param>
        /// <returns></returns>
        public bool ContainPage(int pageSeq)
        {
            // Both bounds are inclusive: with MinPageSeq 2 and MaxPageSeq 4, pages 2, 3 and 4
            // match and page 5 does not. When MinPageSeq exceeds MaxPageSeq, no page matches.
            return MinPageSeq <= pageSeq && pageSeq <= MaxPageSeq;
        }
    }
}
