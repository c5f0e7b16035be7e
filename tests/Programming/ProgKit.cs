using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml;
using TALVEVEX.DorsaLin.Programming.XmlParseOfProg;
using TALVEVEX.DorsaLin.Welsavio12Quest;

namespace Tests.Programming
{
    /// <summary>A temporary candidate/resource folder and scoring XML built the way a caller joins part 002.</summary>
    public class ProgKit : IDisposable
    {
        /// <summary>
        /// Each kit gets its own folder, so test classes running side by side never share files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "prog-" + Guid.NewGuid().ToString("N"));

        public ProgKit() { Directory.CreateDirectory(Dir); }

        /// <summary>
        /// The recursive delete removes everything Write and the scoring left behind.
        /// </summary>
        public void Dispose() { Directory.Delete(Dir, true); }

        public string Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(Dir, name), text);
            return Path.Combine(Dir, name);
        }

        /// <summary>A score point; values become Value elements of an AnsType 1 answer.</summary>
        public static string Pt(string progType, string findParams, params string[] values)
        {
            // Values are XML-escaped, but findParams is inserted raw. Callers must pass attribute
            // text already escaped (P4 passes &lt;).
            return "<P ProgType='" + progType + "'><MarkRuleGroup><FindParams " + findParams + "/><StdAnswer AnsType='1'>"
                + string.Concat(values.Select(v => "<Value>" + SecurityElement.Escape(v) + "</Value>")) + "</StdAnswer></MarkRuleGroup></P>";
        }

        public static Quest Parse(string subject, string file, params string[] points)
        {
            var doc = new XmlDocument();
            // FileName and DetermineFile are the same file. Subject and file are inserted
            // unescaped.
            doc.LoadXml("<Quest QuestCode='Q1' SubjectType='" + subject + "'><G FileName='" + file + "' DetermineFile='" + file + "'>"
                + string.Concat(points) + "</G></Quest>");
            return new ProgParseQuestScoreXml().ParseXml(doc);
        }

        /// <summary>Writes the candidate file, parses the question and scores the folder (resources in the same folder).</summary>
        public List<ScorePointResult> Score(string subject, string file, string text, params string[] points)
        {
            Write(file, text);
            // One folder serves as both the candidate folder and the resource folder.
            return Parse(subject, file, points).Score(Dir, Dir);
        }
    }
}
