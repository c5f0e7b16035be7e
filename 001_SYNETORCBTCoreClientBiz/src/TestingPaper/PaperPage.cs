using System.Collections.Generic;

namespace SYNETOR.CBT.Core.ClientBiz.TestingPaper
{
    /// <summary>
    /// 考试页面的客户端版本
    /// </summary>
    public class PaperPage
    {
        private SYNETOR.QB.DomainModel.Test.TestingPage _page;
        public SYNETOR.QB.DomainModel.Test.TestingPage Internal { get { return _page; } }

        public PaperPage(SYNETOR.QB.DomainModel.Test.TestingPage page, Paper paper)
        {
            _page = page;
            this.Paper = paper;
        }

        public Paper Paper { get; private set; }
        /// <summary>
        /// 页序，从1起
        /// </summary>
        public int Seq { get { return _page.Seq; } }
        public string FileName { get { return _page.FileName; } }
        /// <summary>
        /// 页面HTML
        /// </summary>
        public string Content { get { return _page.Content; } }
        /// <summary>
        /// 页面上的交互
        /// </summary>
        public List<Interaction> Interactions { get; set; }
        /// <summary>
        /// 管控该页的分段计时，没有时为空
        /// </summary>
        public PageTimer PageTimer { get; set; }
    }
}
