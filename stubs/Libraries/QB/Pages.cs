// Stand-in for the question bank's testing pages (SYNETOR.QB.DomainModel.Test, .BookTest) and paper binding (SYNETOR.QB.DomainModel.PaperBind).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SYNETOR.QB.DomainModel.Entity;

namespace SYNETOR.QB.DomainModel.Test
{
    /// <summary>考试页面：一道题一页</summary>
    [Serializable]
    public class TestingPage
    {
        public int Seq { get; set; }
        public string FileName { get; set; }
        /// <summary>页面 HTML</summary>
        public string Content { get; set; }
        /// <summary>页面上的交互，按 Sid</summary>
        public Dictionary<string, Interaction> Interactions { get; set; }
    }
}

namespace SYNETOR.QB.DomainModel.BookTest
{
    /// <summary>
    /// 写考试页面的 HTML。每个交互一个
    /// &lt;div class="interaction" data-sid="…" data-type="Text|Choice|FileOperation"&gt;&lt;p&gt;提示&lt;/p&gt;…&lt;input id="Sid"/&gt;&lt;/div&gt;，
    /// 里面只有 p、ol/li、a、input，没有嵌套的 div；页面用 &lt;script src="PaperPage.js"&gt; 引用页面运行脚本。
    /// </summary>
    public static class TestBookWriter
    {
        public const string RuntimeScript = "PaperPage.js";

        public static string WritePage(Paper paper, int seq, Item item, PaperAdaptiveData adaptiveData, bool showAnswer, bool includeRuntime)
        {
            var sb = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"/><title>").Append(E(paper.Name)).Append("</title>");
            if (includeRuntime) sb.Append("<script src=\"").Append(RuntimeScript).Append("\"></script>");
            sb.Append("</head>\n<body data-page-seq=\"").Append(seq).Append("\">\n<div class=\"item\" data-sid=\"").Append(E(item.Sid)).Append("\">");
            if (!string.IsNullOrEmpty(item.Stem)) sb.Append("<p class=\"stem\">").Append(E(item.Stem)).Append("</p>");
            var parameters = adaptiveData == null ? null : adaptiveData.GetItemsAdaptiveParameter();
            foreach (var interaction in item.SubItemList.SelectMany(x => x.InteractionList))
            {
                sb.Append("\n<div class=\"interaction\" data-sid=\"").Append(E(interaction.Sid)).Append("\" data-type=\"").Append(interaction.InteractionType)
                    .Append("\"><p>").Append(E(interaction.Prompt)).Append("</p>");
                var choice = interaction.ConcreteInteraction as InteractionChoice;
                if (choice != null && choice.Options != null)
                {
                    List<IAdaptiveParameter> p = null;
                    var order = parameters != null && parameters.TryGetValue(interaction.Sid, out p)
                        ? ((OrderAdaptiveParameter)p[0]).Order : Enumerable.Range(0, choice.Options.Count).ToList();
                    sb.Append("<ol>");
                    for (int i = 0; i < order.Count; i++)
                        sb.Append("<li>").Append((char)('A' + i)).Append(". ").Append(E(choice.Options[order[i]])).Append("</li>");
                    sb.Append("</ol>");
                }
                foreach (var r in item.ResourceList.Where(x => x.TargetSid == interaction.Sid && x.ResourceType == ResourceType.PositiveFile))
                    sb.Append("<p><a class=\"resource\" href=\"Resources/").Append(E(r.Sid + r.FileExt)).Append("\">").Append(E(r.Sid + r.FileExt)).Append("</a></p>");
                var answer = showAnswer ? interaction.ConcreteInteraction.GenerateReplySample() : null;
                if (answer != null) sb.Append("<p class=\"answer\">").Append(E(answer)).Append("</p>");
                sb.Append("<input id=\"").Append(E(interaction.Sid)).Append(interaction.InteractionType == InteractionType.FileOperation ? "\" readonly/>" : "\"/>").Append("</div>");
            }
            return sb.Append("\n</div>\n</body></html>\n").ToString();
        }

        static string E(string text)
        {
            return (text ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }
}

namespace SYNETOR.QB.DomainModel.PaperBind
{
    /// <summary>给考生绑定试卷的结果：试卷和它的自适应数据（为空时由服务端选择）</summary>
    [Serializable]
    public class BindResult
    {
        public string PaperSid { get; set; }
        public PaperAdaptiveData AdaptiveData { get; set; }
    }
}
