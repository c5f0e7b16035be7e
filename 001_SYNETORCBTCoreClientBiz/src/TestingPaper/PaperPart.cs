using System.Collections.Generic;

namespace SYNETOR.CBT.Core.ClientBiz.TestingPaper
{
    /// <summary>
    /// 试卷部分的客户端版本：每个块(SectionPart)对应一个PaperSection。
    /// </summary>
    public class PaperPart
    {
        private SYNETOR.QB.DomainModel.Entity.Part _part;
        public SYNETOR.QB.DomainModel.Entity.Part Internal { get { return _part; } }

        /// <summary>
        /// The ref counters are the running view sequence numbers of items, sub items and
        /// interactions, shared across the whole paper.
        /// </summary>
        public PaperPart(SYNETOR.QB.DomainModel.Entity.Part part, Paper paper, ref int itemSeq, ref int subitemSeq, ref int iactionSeq)
        {
            _part = part;
            this.Paper = paper;
            this.Sections = new List<PaperSection>();
            // Sections follow SectionParts order, so the shared counters number items and
            // interactions across sections in that order.
            foreach (var sectionPart in part.SectionParts)
            {
                // Counters pass by ref: after this loop they hold the last numbers used, and the
                // next part continues from them.
                this.Sections.Add(new PaperSection(sectionPart, ref itemSeq, ref subitemSeq, ref iactionSeq));
            }
        }

        public string Sid { get { return _part.Sid; } }
        public string Name { get { return _part.Name; } }
        public Paper Paper { get; private set; }
        public List<PaperSection> Sections { get; set; }
    }
}
