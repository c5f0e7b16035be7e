using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SYNETOR.CBT.Core.DomainModel.Entity;
using Tests.Server;
using Xunit;

namespace Tests.Client
{
    /// <summary>The exam client (bin/CBTClient.exe) run as its users run it, against the stand-in servers.</summary>
    public class ClientStartTests
    {
        // C12 through the start: one automation case logs in, starts, answers from the server's reply samples, walks the
        // questions, commits and exits; the server then holds the committed session and the marked replies.
        [Fact]
        public void AutomationCase_RunsThroughTheClient()
        {
            using (var kit = new ServerKit())
            {
                string client = Path.Combine(kit.Dir, "client");
                Directory.CreateDirectory(client);
                string bin = AppDomain.CurrentDomain.BaseDirectory;
                foreach (var f in Directory.GetFiles(bin).Where(x => x.EndsWith(".dll") || x.EndsWith(".so") || x.EndsWith("CBTClient.exe")))
                    File.Copy(f, Path.Combine(client, Path.GetFileName(f)));
                // App.config with the servers' ports, the folders under the test's folder and a walk of 1.1 s a step.
                var config = XDocument.Load(Path.Combine(bin, "CBTClient.exe.config"));
                var settings = new[]
                {
                    Tuple.Create("ThriftPort", kit.ThriftPort.ToString()), Tuple.Create("SignalRPort", kit.PushPort.ToString()),
                    Tuple.Create("FileServerRsyncPort", kit.RsyncPort.ToString()), Tuple.Create("ReplyPath", Path.Combine(client, "Reply")),
                    Tuple.Create("PagePath", Path.Combine(client, "Page")), Tuple.Create("ResourcePath", Path.Combine(client, "Resource")),
                    Tuple.Create("AutomationCase.SkipIntercation_Interval", "1100"), Tuple.Create("AutomationCase.SkipRamdomIntercation_Count", "0")
                };
                foreach (var s in settings)
                    config.Descendants("add").Single(x => (string)x.Attribute("key") == s.Item1).SetAttributeValue("value", s.Item2);
                config.Save(Path.Combine(client, "CBTClient.exe.config"));

                var psi = new ProcessStartInfo("mono", string.Format("\"{0}\" --auto {1}", Path.Combine(client, "CBTClient.exe"), ServerKit.Code)) { UseShellExecute = false };
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (var p = Process.Start(psi))
                {
                    bool exited = p.WaitForExit(180000);
                    if (!exited) p.Kill();
                    Assert.True(exited, "the client did not finish its case");
                }

                var session = kit.State.Sessions.Values.Single(x => x.CandidateTestCode == ServerKit.Code);
                Assert.Equal(TestSessionStatusEnum.Commit, session.Status);
                // Every interaction (choice, two texts, the programming question) was answered from a sample and marked
                // locally to the sample's reference score.
                var replies = kit.State.Replies[session.TestPaperSid].Values;
                Assert.Equal(4, replies.Count);
                Assert.All(replies, r => { Assert.NotNull(r.ReplySampleSid); Assert.Equal(r.ExpectScore, r.Score); });
                // The walk left the first two pages after 1.1 s or more on each.
                Assert.True(kit.State.PageActions[session.TestPaperSid].Values.Count(x => x.Duration > 0) >= 2);
                // The exit emptied the client's reply folder.
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(client, "Reply")));
            }
        }
    }
}
