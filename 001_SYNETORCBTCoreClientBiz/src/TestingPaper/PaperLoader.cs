using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.QB.DomainModel;
using System;
using System.Collections.Generic;

namespace SYNETOR.CBT.Core.ClientBiz.TestingPaper
{
    /// <summary>
    /// 从考试会话的试卷数据加载客户端试卷
    /// </summary>
    public static class PaperLoader
    {
        public static Paper LoadFromDomainModel(SYNETOR.QB.DomainModel.Entity.Paper paper, Func<SubItem, string> replyDirectoryProvider, PaperAdaptiveData adaptiveData, IEnumerable<Reply> replys)
        {
            return new Paper(paper, replyDirectoryProvider, adaptiveData, replys);
        }
    }
}
