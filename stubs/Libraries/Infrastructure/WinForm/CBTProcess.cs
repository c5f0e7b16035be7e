// Stands in for SYNETOR.Infrastructure.WinForm.ProcessBar.CBTProcess (progress window running a background job).
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SYNETOR.Infrastructure.WinForm.ProcessBar
{
    /// <summary>
    /// 进度窗口
    /// </summary>
    public static class CBTProcess
    {
        /// <summary>
        /// 显示模态进度窗口，在后台线程运行work（参数：进度回调，百分比0-100；取消令牌，由“取消”按钮或关窗触发），
        /// 完成后关闭窗口并调用onCompleted。取消时不调用onCompleted，work出错时抛出该异常
        /// </summary>
        public static void Process(Action<Action<int>, CancellationToken> work, Action onCompleted)
        {
            Exception error = null;
            bool done = false, cancelled;
            using (var cts = new CancellationTokenSource())
            using (var form = new Form { Text = "请稍候", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, TopMost = true, ClientSize = new System.Drawing.Size(360, 80) })
            {
                var bar = new ProgressBar { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(336, 23) };
                var cancel = new Button { Text = "取消", Location = new System.Drawing.Point(273, 45) };
                cancel.Click += (s, e) => cts.Cancel();
                form.Controls.AddRange(new Control[] { bar, cancel });
                form.FormClosing += (s, e) =>
                {
                    if (!done)
                    {
                        cts.Cancel();
                        e.Cancel = true;
                    }
                };
                Action<int> showProcess = percent => form.BeginInvoke((Action)(() => bar.Value = Math.Max(0, Math.Min(100, percent))));
                form.Shown += (s, e) => Task.Run(() => work(showProcess, cts.Token)).ContinueWith(t =>
                {
                    error = t.Exception == null ? null : t.Exception.GetBaseException();
                    form.BeginInvoke((Action)(() =>
                    {
                        done = true;
                        form.Close();
                    }));
                });
                form.ShowDialog();
                cancelled = cts.IsCancellationRequested;
            }
            if (cancelled && (error == null || error is OperationCanceledException))
                return;
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            onCompleted();
        }
    }
}
