// Stands in for the SYNETOR.Infrastructure.WinForm message boxes (TCMessageBox, CBTMessageBox): modal boxes that close themselves after a while, so no unattended run waits on them forever.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SYNETOR.Infrastructure.WinForm
{
    /// <summary>
    /// 错误提示框（模态，60秒后自动关闭）
    /// </summary>
    public static class TCMessageBox
    {
        public static void Error(string text, string caption)
        {
            MessageDialog.Show(text, caption, SystemIcons.Error, 60000);
        }

        public static void Exception(System.Exception ex, string caption)
        {
            MessageDialog.Show(string.Format("{0}: {1}", ex.GetType().Name, ex.Message), caption, SystemIcons.Error, 60000);
        }
    }

    /// <summary>
    /// 信息提示框（模态，5秒后自动关闭）
    /// </summary>
    public static class CBTMessageBox
    {
        public static void Information(string text)
        {
            MessageDialog.Show(text, "提示", SystemIcons.Information, 5000);
        }
    }

    internal static class MessageDialog
    {
        internal static void Show(string text, string caption, Icon icon, int autoCloseMilliseconds)
        {
            using (var form = new Form { Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, TopMost = true })
            using (var timer = new Timer { Interval = autoCloseMilliseconds })
            {
                var picture = new PictureBox { Image = icon.ToBitmap(), Location = new Point(16, 20), Size = new Size(32, 32) };
                var label = new Label { Text = text, AutoSize = true, MaximumSize = new Size(600, 0), Location = new Point(60, 24) };
                var ok = new Button { Text = "确定", DialogResult = DialogResult.OK };
                form.Controls.AddRange(new Control[] { picture, label, ok });
                form.AcceptButton = ok;
                form.Load += (s, e) =>
                {
                    form.ClientSize = new Size(Math.Max(label.Right + 24, 260), Math.Max(label.Bottom, picture.Bottom) + ok.Height + 32);
                    ok.Location = new Point(form.ClientSize.Width - ok.Width - 12, form.ClientSize.Height - ok.Height - 12);
                };
                timer.Tick += (s, e) => form.Close();
                form.Shown += (s, e) => timer.Start();
                form.ShowDialog();
            }
        }
    }
}
