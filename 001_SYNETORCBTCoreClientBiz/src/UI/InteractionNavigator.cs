/*
 * Shows a strip of navigator buttons, one per interaction whose ViewSeq lies in a configured
 * range, and wraps them into rows to fit the control's width. Initialize must run first: it builds
 * the button array and subscribes to reply and page changes. A reply change repaints the matching
 * button, and a page change moves focus from the old page's buttons to the new page's. Clicks from
 * all buttons come out of one merged InteractionNavigate stream, and GetHeight gives the height of
 * the current grid.
 */
using SYNETOR.CBT.Core.ClientBiz.TestingPaper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Forms;

namespace SYNETOR.CBT.Core.ClientBiz.UI
{
    public partial class InteractionNavigator : UserControl
    {
        private Paper paper;

        /// <summary>
        /// Inclusive ViewSeq range shown; a button's index in buttons is its ViewSeq minus
        /// minInteractionViewSeq.
        /// </summary>
        private int minInteractionViewSeq;
        private int maxInteractionViewSeq;

        InteractionNavigatorButton[] buttons;

        /// <summary>
        /// Grid shape applied by the last relayout, compared in OnResize and used by GetHeight.
        /// </summary>
        private int rowCount = 1;
        private int columnsCount = 1;

        public InteractionNavigator()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Reads buttons, so it throws until Initialize has built them.
        /// </summary>
        public IObservable<Interaction> InteractionNavigate
        {
            get
            {
                return Observable.Merge(buttons.Select(x => x.InteractionNavigate));
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (buttons == null || buttons.Count() == 0)
            {
                return;
            }

            // Columns are the number of whole button widths that fit, at least one. Example: Width
            // 200 and BtnWidth 36 give 5 columns, and 12 buttons give 12/5 = 2 full rows plus 1
            // for the remainder, so 3 rows.
            var columnCount = this.Width / InteractionNavigatorButton.BtnWidth;
            columnCount = columnCount == 0 ? 1 : columnCount;
            int rowCount = buttons.Count() / columnCount + (buttons.Count() % columnCount == 0 ? 0 : 1);

            // Buttons move only when the grid shape changes.
            if (this.rowCount == rowCount && this.columnsCount == columnCount)
            {
                return;
            }

            this.rowCount = rowCount;
            this.columnsCount = columnCount;

            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < columnCount; j++)
                {
                    // Row-major placement: with 5 columns, index 7 lands at row 1, column 2, which
                    // is Left 72, Top 42.
                    var idx = i * columnCount + j;
                    // The last row may be only partly filled.
                    if (buttons.Count() <= idx)
                    {
                        return;
                    }

                    var button = buttons[idx];
                    button.Left = j * InteractionNavigatorButton.BtnWidth;
                    button.Top = i * InteractionNavigatorButton.BtnHeight;
                }
            }
        }

        public int GetHeight()
        {
            return this.rowCount * InteractionNavigatorButton.BtnHeight;
        }

        public void Initialize(IObservable<Interaction> ReplyChanged, IObservable<KeyValuePair<PaperPage, PaperPage>> CurrentPageChanged, Paper paper, int minInteractionViewSeq = 1, int maxInteractionViewSeq = 0)
        {
            this.paper = paper;
            this.minInteractionViewSeq = minInteractionViewSeq;
            // A non-positive maximum means every interaction up to the largest ViewSeq in the
            // paper.
            if (maxInteractionViewSeq <= 0)
            {
                maxInteractionViewSeq = paper.Interactions.Select(x => x.Value).Max(x => x.ViewSeq);
            }
            this.maxInteractionViewSeq = maxInteractionViewSeq;

            this.buttons = new InteractionNavigatorButton[maxInteractionViewSeq - minInteractionViewSeq + 1];
            // Each ViewSeq in the range must belong to some interaction, or First throws. Buttons
            // start in a single row until OnResize wraps them.
            for (int i = minInteractionViewSeq; i <= maxInteractionViewSeq; i++)
            {
                var newBtn = new InteractionNavigatorButton(paper.Interactions.Select(x => x.Value).First(x => x.ViewSeq == i));
                this.buttons[i - minInteractionViewSeq] = newBtn;
                newBtn.Parent = this;
                newBtn.Left = (i - minInteractionViewSeq) * newBtn.Width;
                newBtn.Top = 0;

                newBtn.RefreshUI();
            }

            // ObserveOn uses the context current at this call, so calling Initialize on the UI
            // thread keeps the handlers on that thread.
            var replyChangedSubscription = ReplyChanged.ObserveOn(SynchronizationContext.Current).Subscribe(this.OnReplyChanged);
            var pageChangedSubscription = CurrentPageChanged.ObserveOn(SynchronizationContext.Current).Subscribe(this.OnPageChanged);

            // Both subscriptions end with the control.
            this.Disposed += (sender, e) =>
            {
                replyChangedSubscription.Dispose();
                pageChangedSubscription.Dispose();
            };
        }

        private InteractionNavigatorButton GetButton(Interaction interaction)
        {
            var viewSeq = interaction.ViewSeq;
            // Interactions outside the range have no button, and callers skip the null. Example:
            // min 3 and ViewSeq 5 give index 2.
            if (viewSeq < this.minInteractionViewSeq || viewSeq > this.maxInteractionViewSeq)
            {
                return null;
            }
            return buttons[viewSeq - this.minInteractionViewSeq];
        }

        private void OnReplyChanged(Interaction interaction)
        {
            var button = GetButton(interaction);
            if (button != null)
            {
                button.RefreshUI();
            }
        }

        private void OnPageChanged(KeyValuePair<PaperPage, PaperPage> kvp)
        {
            var oldPage = kvp.Key;
            var newPage = kvp.Value;

            // Old buttons lose focus before new ones gain it, so an interaction on both pages ends
            // up focused.
            if (oldPage != null)
            {
                foreach (var interaction in oldPage.Interactions)
                {
                    var btn = GetButton(interaction);
                    if (btn != null)
                    {
                        btn.SetFocus(false);
                    }
                }
            }

            if (newPage != null)
            {
                foreach (var interaction in newPage.Interactions)
                {
                    var btn = GetButton(interaction);
                    if (btn != null)
                    {
                        btn.SetFocus(true);
                    }
                }
            }
        }

        public void RefreshUI()
        {
            Array.ForEach(buttons, x => x.RefreshUI());
        }
    }
}
