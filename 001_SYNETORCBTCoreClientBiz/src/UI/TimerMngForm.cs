using SYNETOR.CBT.Core.ClientBiz.Engine;
using SYNETOR.CBT.Core.ClientBiz.Engine.Timer;
using System;
using System.Linq;
using System.Windows.Forms;

namespace SYNETOR.CBT.Core.ClientBiz.UI
{
    /// <summary>
    /// 时钟管理窗口：列出考试引擎的各个时钟及其状态，每秒刷新；选中时钟时发出TimerSelectedEvent，
    /// sender为Tuple&lt;时钟名称, 时钟对象&gt;。
    /// </summary>
    public class TimerMngForm : Form
    {
        private TestEngine testEngine;
        private ListView listTimers;
        private System.Windows.Forms.Timer refreshTimer;

        /// <summary>
        /// 选中时钟，sender为Tuple&lt;string, object&gt;
        /// </summary>
        public event EventHandler TimerSelectedEvent;

        public TimerMngForm(TestEngine testEngine)
        {
            this.TopMost = true;
            this.testEngine = testEngine;
            InitializeComponent();
        }

        /// <summary>
        /// 执行
        /// </summary>
        public void Execute()
        {
            // Rebuilt on each call; each row's Tag holds the timer instance read from the engine
            // now, so a property later pointing at a new timer is not followed.
            listTimers.Items.Clear();
            // Every public TestEngine property whose type is an AbstractLoopActionTimer gets a
            // row, named after the property.
            foreach (var property in typeof(TestEngine).GetProperties().Where(x => typeof(AbstractLoopActionTimer).IsAssignableFrom(x.PropertyType)))
            {
                var item = new ListViewItem(property.Name) { Tag = property.GetValue(testEngine) };
                // Five empty cells so indices 1 to 5 exist for RefreshState, matching the six
                // columns.
                item.SubItems.AddRange(new[] { "", "", "", "", "" });
                listTimers.Items.Add(item);
            }
            RefreshState();
            refreshTimer.Start();
            this.Show();
        }

        /// <summary>
        /// 刷新时钟状态：间隔、运行、最近执行、最近完成、最近错误
        /// </summary>
        private void RefreshState()
        {
            foreach (ListViewItem item in listTimers.Items)
            {
                var timer = (AbstractLoopActionTimer)item.Tag;
                item.SubItems[1].Text = timer.Interval.ToString();
                item.SubItems[2].Text = timer.IsRunning ? "运行" : "停止";
                item.SubItems[3].Text = string.Format("{0:HH:mm:ss}", timer.LastCommitTime);
                item.SubItems[4].Text = string.Format("{0:HH:mm:ss}", timer.LastCompleteTime);
                item.SubItems[5].Text = timer.LastError?.Message ?? "";
            }
        }

        private void ListTimers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndexChanged also fires when the selection is cleared; nothing is raised
            // then.
            if (listTimers.SelectedItems.Count == 0)
                return;
            var item = listTimers.SelectedItems[0];
            // The sender is the name and timer pair, not this form.
            TimerSelectedEvent?.Invoke(new Tuple<string, object>(item.Text, item.Tag), EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                refreshTimer.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Text = "时钟";
            this.ShowIcon = false;
            this.listTimers = new ListView { Name = "listTimers", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            foreach (var column in new[] { "时钟", "间隔(ms)", "状态", "最近执行", "最近完成", "最近错误" })
                this.listTimers.Columns.Add(column, 100);
            this.listTimers.SelectedIndexChanged += ListTimers_SelectedIndexChanged;
            this.refreshTimer = new System.Windows.Forms.Timer { Interval = 1000 };
            this.refreshTimer.Tick += (s, e) => RefreshState();
            this.Controls.Add(this.listTimers);
        }
    }
}
