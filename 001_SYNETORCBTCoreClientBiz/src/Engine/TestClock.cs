using log4net;
using System;
using System.Diagnostics;

namespace SYNETOR.CBT.Core.ClientBiz.Engine
{
    /// <summary>
    /// 考试时钟（单位：秒）。每秒触发一次OnTimerTick(总时长, 已流逝时长)；
    /// 停止后再启动时，已流逝时长继续累加，只有Initialize才清零。
    /// </summary>
    public class TestClock
    {
        static ILog _log = LogManager.GetLogger(typeof(TestClock));

        private readonly object _sync = new object();
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private System.Threading.Timer _timer;

        /// <summary>
        /// 本次计时的总时长（秒），剩余时间 = TotalLength - 已流逝时长
        /// </summary>
        public int TotalLength { get; set; }

        /// <summary>
        /// 已流逝时长（秒）
        /// </summary>
        public int ElapseLength { get { return (int)_stopwatch.Elapsed.TotalSeconds; } }

        /// <summary>
        /// 每秒触发：(totalLength, elapseLength)。在线程池线程上触发，界面处理需自行切换线程且不要同步等待界面线程，
        /// 否则界面线程调用Stop时会死锁。
        /// </summary>
        public event Action<int, int> OnTimerTick;

        /// <summary>
        /// 设置总时长并清零已流逝时长
        /// </summary>
        public void Initialize(int totalLength)
        {
            lock (_sync)
            {
                TotalLength = totalLength;
                _stopwatch.Reset();
            }
        }

        public void Start()
        {
            lock (_sync)
            {
                if (_timer != null)
                    return;
                _log.Debug($"考试时钟启动，总时长{TotalLength}秒，已流逝{ElapseLength}秒");
                _stopwatch.Start();
                _timer = new System.Threading.Timer(Tick, null, 1000, 1000);
            }
        }

        /// <summary>
        /// 停止计时，返回后不会再触发OnTimerTick
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                if (_timer == null)
                    return;
                _timer.Dispose();
                _timer = null;
                _stopwatch.Stop();
                _log.Debug($"考试时钟停止，已流逝{ElapseLength}秒");
            }
        }

        private void Tick(object state)
        {
            lock (_sync)
            {
                // 已停止的时钟可能还有排队的回调
                if (_timer == null)
                    return;
                try
                {
                    OnTimerTick?.Invoke(TotalLength, ElapseLength);
                }
                catch (System.Exception e)
                {
                    _log.Error("考试时钟处理出错", e);
                }
            }
        }
    }
}
