using System;
using System.Linq;
using System.Xml;
using TALVEVEX.DorsaLin.Programming.XmlParseOfProg;

/// <summary>
/// Scores a candidate folder with a programming question's scoring XML:
///   Example.exe score.xml candidateFolder resourceFolder
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // Fewer than three arguments exits with 2, and any extra arguments are ignored.
        if (args.Length < 3)
        {
            Console.WriteLine("usage: Example.exe <scoring xml> <candidate folder> <resource folder>");
            return 2;
        }
        var xmlDoc = new XmlDocument();
        xmlDoc.Load(args[0]);
        var quest = new ProgParseQuestScoreXml().ParseXml(xmlDoc);
        var results = quest.Score(args[1], args[2]);
        for (int i = 0; i < results.Count; i++)
        {
            Console.WriteLine("{0}. {1}  answer: {2}", i + 1, results[i].Passed ? "PASS" : "FAIL", results[i].KsAnswerText);
            Console.WriteLine("   {0}", results[i].Description);
        }
        int passed = results.Count(r => r.Passed);
        // This avoids dividing by zero when there are no results. P0 formats by culture, so 3 of 4
        // prints about "75%".
        Console.WriteLine("passed {0}/{1} ({2:P0})", passed, results.Count, results.Count == 0 ? 0 : (double)passed / results.Count);
        return 0;
    }
}
