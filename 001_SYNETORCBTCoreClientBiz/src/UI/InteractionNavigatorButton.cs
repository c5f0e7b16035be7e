/*
 * Draws one navigator cell for a single interaction: its ViewSeq as text, a center image picked
 * from replied, focused and hovered state, and a bottom strip showing whether the reply is
 * flagged. Clicks on the label or the strip are published as the interaction through
 * InteractionNavigate, which attaches its Click handlers only while observed. Hovering either part
 * shows the reply's CheckText in a tooltip when flagged, and leaving disposes it. The navigator
 * drives SetFocus and RefreshUI, while mouse events over the label update hover state.
 */
using SYNETOR.CBT.Core.ClientBiz.TestingPaper;
using SYNETOR.CBT.Core.DomainModel.Entity;
using System;
using System.Drawing;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Forms;

namespace SYNETOR.CBT.Core.ClientBiz.UI
{
    public partial class InteractionNavigatorButton : UserControl
    {
        /// <summary>
        /// Shared cell size, applied in InitializeComponentEx and used by the navigator to lay out
        /// rows and columns.
        /// </summary>
        public static int BtnWidth = 36;
        public static int BtnHeight = 42;

        /// <summary>
        /// Hover state tracks only the center label; the bottom strip never sets it.
        /// </summary>
        private bool mouseEnterFlag;
        private bool focusState;

        private Interaction interaction;

        private ToolTip flagToolTip;
        public InteractionNavigatorButton()
        {
            this.InitializeComponent();

            this.InitializeComponentEx();
        }

        /// <summary>
        /// Only the interaction constructor assigns this; the parameterless constructor leaves it
        /// null.
        /// </summary>
        public IObservable<Interaction> InteractionNavigate { get; private set; }

        public InteractionNavigatorButton(Interaction interaction) : this()
        {
            this.interaction = interaction;
            // Runs after this() has sized the control and attached the hover handlers.
            this.btnCenter.Text = interaction.ViewSeq.ToString();

            // FromEventPattern attaches each Click handler on subscribe and removes it on dispose,
            // and every click maps to this button's interaction.
            this.InteractionNavigate = Observable.Merge(
                Observable.FromEventPattern(x =>
                {
                    this.panelBottom.Click += x;
                },
                x =>
                {
                    this.panelBottom.Click -= x;
                }).Select(x => interaction),
                Observable.FromEventPattern(x =>
                {
                    this.btnCenter.Click += x;
                },
                x =>
                {
                    this.btnCenter.Click -= x;
                }).Select(x => interaction)
                );

            // The label thus gets these tooltip handlers in addition to the hover handlers from
            // InitializeComponentEx.
            panelBottom.MouseEnter += this.ShowFlagText;
            btnCenter.MouseEnter += this.ShowFlagText;
            panelBottom.MouseLeave += this.CloseFlagText;
            btnCenter.MouseLeave += this.CloseFlagText;
        }

        private void InitializeComponentEx()
        {
            this.Width = BtnWidth;
            this.Height = BtnHeight;

            this.btnCenter.MouseEnter += this.BtnCenter_MouseEnter;
            this.btnCenter.MouseLeave += this.BtnCenter_MouseLeave;

            this.panelCenter.BackgroundImageLayout = ImageLayout.Stretch;

            // Docked at the bottom, the 6-pixel strip leaves the rest of the 42-pixel height to
            // the filled center panel.
            this.panelBottom.Height = 6;
            this.panelBottom.BackgroundImageLayout = ImageLayout.Stretch;
        }

        private void BtnCenter_MouseLeave(object sender, EventArgs e)
        {
            this.mouseEnterFlag = false;
            this.RefreshUI();
        }

        private void BtnCenter_MouseEnter(object sender, EventArgs e)
        {
            this.mouseEnterFlag = true;
            this.RefreshUI();
        }

        public void SetFocus(bool focusState)
        {
            this.focusState = focusState;
            this.RefreshUI();
        }

        public void RefreshUI()
        {
            // A missing BindReply counts as neither replied nor flagged.
            var replyed = this.interaction.BindReply != null && this.interaction.BindReply.ReplyStatus == ReplyStatusEnum.Replied;
            var flagged = this.interaction.BindReply != null && this.interaction.BindReply.CheckStatus == CheckStatusEnum.Checked;
            this.panelBottom.BackgroundImage = flagged ? global::SYNETOR.CBT.Core.ClientBiz.Properties.Resources.snnavitem_flagged : global::SYNETOR.CBT.Core.ClientBiz.Properties.Resources.snnavitem_unflagged;
            // The eight branches cover every combination of replied, focused and hovered, so each
            // call sets exactly one center image.
            if (replyed && focusState && mouseEnterFlag)
            {
                this.panelCenter.BackgroundImage = global::SYNETOR.CBT.Core.ClientBiz.Properties.Resources.snnavitem_answered_focused_hover;
            }
            else if(replyed && focusState && !mouseEnterFlag)
            {
                this.panelCenter.BackgroundImage = global::SYNETOR.CBT.Core.ClientBiz.Properties.Resources.snnavitem_answered_focused;
            }
            else if (replyed && !focusState && mouseEnterFlag)
            {
                this.panelCenter.BackgroundImage = global::SYNETOR.CBT.Core.ClientBiz.Properties.Resources.snnavitem_answered_unfocused_hover;
            }
            else if (replyed && !focusState && !mouseEnterFlag)
            {
                this.panelCenter.BackgroundImage = global::SYNETOR.CBT.Core.ClientBiz.Properties.Resources.snnavitem_answered_unfocused;
            }
            else if (!replyed && focusState && mouseEnterFlag)
            {
                this.panelCenter.BackgroundImage = global::SYNETOR.CBT.Core.ClientBiz.Properties.Resources.snnavitem_unanswered_focused_hover;
            }
            else if (!replyed && focusState && !mouseEnterFlag)
            {
                this.panelCenter.BackgroundImage = global::SYNETOR.CBT.Core.ClientBiz.Properties.Resources.snnavitem_unanswered_focused;
            }
            else if (!replyed && !focusState && mouseEnterFlag)
            {
                this.panelCenter.BackgroundImage = global::SYNETOR.CBT.Core.ClientBiz.Properties.Resources.snnavitem_unanswered_unfocused_hover;
            }
            else if (!replyed && !focusState && !mouseEnterFlag)
            {
                this.panelCenter.BackgroundImage = global::SYNETOR.CBT.Core.ClientBiz.Properties.Resources.snnavitem_unanswered_unfocused;
            }
        }

        /// <summary>
        /// 标志提示显示
        /// </summary>
        private void ShowFlagText(object sender, EventArgs e)
        {
            // With a missing BindReply the null-conditional yields null, which is not Checked, so
            // no tooltip appears.
            if (this.interaction.BindReply?.CheckStatus == CheckStatusEnum.Checked)
            {
                Point pt = this.PointToScreen(this.Location);

                // A new ToolTip is made on each flagged hover and stored in the field that
                // CloseFlagText and Dispose act on.
                flagToolTip = new ToolTip();
                flagToolTip.InitialDelay = 0;

                // Coordinates are relative to btnCenter: x equal to this control's width, 36 by
                // default, places the note just right of the cell, level with its top.
                flagToolTip.Show(this.interaction.BindReply.CheckText, btnCenter, this.Width,0);
            }
        }


        /// <summary>
        /// 标志提示关闭
        /// </summary>
        private void CloseFlagText(object sender, EventArgs e)
        {
            // Disposing the tooltip hides the note, also when the flag was cleared meanwhile.
            if (flagToolTip != null)
            {
                flagToolTip.Dispose();
            }
        }
    }
}
