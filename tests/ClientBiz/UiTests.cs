using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows.Forms;
using SYNETOR.CBT.Core.ClientBiz.TestingPaper;
using SYNETOR.CBT.Core.ClientBiz.UI;
using SYNETOR.CBT.Core.DomainModel.Entity;
using Xunit;

namespace Tests.ClientBiz
{
    /// <summary>The navigator and the developer windows.</summary>
    public class UiTests : IDisposable
    {
        private readonly ClientKit kit = new ClientKit();
        public void Dispose() { kit.Dispose(); }

        static void Pump(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) { Application.DoEvents(); Thread.Sleep(20); }
        }

        static Color Colour(Control button, string panel)
        {
            return ((Bitmap)button.Controls.Find(panel, false)[0].BackgroundImage).GetPixel(0, 0);
        }

        [Fact]
        public void Navigator_WrapsButtonsAndShowsReplyFocusAndFlag()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var engine = kit.NewSession();
            engine.Paper.CreatePagesInMemory(engine.PaperPagePath);
            var replyChanged = new Subject<Interaction>();
            var pageChanged = new Subject<KeyValuePair<PaperPage, PaperPage>>();
            using (var nav = new InteractionNavigator { Width = 400 })
            {
                nav.Initialize(replyChanged, pageChanged, engine.Paper);
                var buttons = nav.Controls.Cast<Control>().ToList();
                Assert.Equal(new[] { 0, 36, 72, 108 }, buttons.Select(x => x.Left));

                nav.Width = 80;
                Assert.Equal(84, nav.GetHeight());
                Assert.Equal(new[] { 0, 42 }, new[] { buttons[2].Left, buttons[2].Top });

                var blank = Colour(buttons[0], "panelCenter");
                var x1 = engine.Paper.Interactions["X1"];
                x1.SetReply("B", ReplyStatusEnum.NotDone, CheckStatusEnum.Checked, "check");
                replyChanged.OnNext(x1);
                Pump(() => Colour(buttons[0], "panelCenter") != blank);
                var answered = Colour(buttons[0], "panelCenter");
                Assert.NotEqual(blank, answered);
                Assert.NotEqual(Colour(buttons[1], "panelBottom"), Colour(buttons[0], "panelBottom"));

                // X2 and X3 share the second page.
                var second = engine.Paper.Interactions["X2"].Page;
                pageChanged.OnNext(new KeyValuePair<PaperPage, PaperPage>(null, second));
                Pump(() => Colour(buttons[1], "panelCenter") != blank);
                Assert.Equal(new[] { answered, Colour(buttons[1], "panelCenter"), blank }, new[] { 0, 2, 3 }.Select(x => Colour(buttons[x], "panelCenter")));
                Assert.NotEqual(blank, Colour(buttons[1], "panelCenter"));
                pageChanged.OnNext(new KeyValuePair<PaperPage, PaperPage>(second, x1.Page));
                Pump(() => Colour(buttons[0], "panelCenter") != answered);
                Assert.Equal(new[] { blank, blank }, new[] { 1, 2 }.Select(x => Colour(buttons[x], "panelCenter")));
                Assert.NotEqual(answered, Colour(buttons[0], "panelCenter"));
            }
        }

        [Fact]
        public void PaperInfoForm_ShowsThePaperTreeAndSelectedTimer()
        {
            var engine = kit.NewSession();
            engine.Paper.CreatePagesInMemory(engine.PaperPagePath);
            using (var info = new PaperInfoForm(engine))
            using (var timers = new TimerMngForm(engine))
            {
                info.Execute();
                var tree = (TreeView)info.Controls.Find("treePaper", true)[0];
                var grid = (PropertyGrid)info.Controls.Find("radPropertyGrid1", true)[0];
                Assert.Equal(new[] { "考生(C001)", "TestSession", "试卷(paper)" }, tree.Nodes.Cast<TreeNode>().Select(x => x.Text));
                Assert.Equal(new[] { "SA", "SB" }, tree.Nodes[2].Nodes.Cast<TreeNode>().Select(x => x.Text));
                Assert.Equal("交互(1)(1)", tree.Nodes[2].Nodes[0].Nodes[0].Nodes[0].Text);

                // A choice interaction: FileOperationType is left out instead of throwing.
                info.ShowObjProperty(engine.Paper.Interactions["X1"]);
                var shown = (DynamicTypeDescriptor)grid.SelectedObject;
                Assert.DoesNotContain(shown.Properties, x => x.Name == "FileOperationType");
                Assert.Equal(1, shown.Properties.Single(x => x.Name == "ViewSeq").GetValue(engine.Paper.Interactions["X1"]));
                Assert.Equal(typeof(DynamicTypeDescriptor), shown.Properties.Single(x => x.Name == "Internal" && x.Category == "交互").PropertyType);

                // The timer window hands the selected timer to the paper window, as DevContoller joins them.
                timers.TimerSelectedEvent += (s, e) => { var t = (Tuple<string, object>)s; info.ShowObjProperty(t.Item2, t.Item1); };
                timers.Execute();
                var list = (ListView)timers.Controls.Find("listTimers", true)[0];
                Assert.Equal(9, list.Items.Count);
                list.Items.Cast<ListViewItem>().Single(x => x.Text == "CommitCandidateReplyTimer").Selected = true;
                Pump(() => ((DynamicTypeDescriptor)grid.SelectedObject).Properties.Any(x => x.Name == "MarkBeforeCommit"));
                var timer = (DynamicTypeDescriptor)grid.SelectedObject;
                Assert.Equal("CommitCandidateReplyTimer", timer.Properties.Single(x => x.Name == "MarkBeforeCommit").Category);
                Assert.DoesNotContain(timer.Properties, x => x.Name == "Interval");
            }
        }
    }
}
