using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SYNETOR.CBT.Core.DomainModel.Entity;
using Tests.Server;
using Xunit;

namespace Tests.Client
{
    /// <summary>The exam client (bin/CBTClient.exe) run as its users run it, against the stand-in servers.</summary>
    public class ClientStartTests
    {
        /// <summary>
        /// bin/CBTClient.exe copied to the test's folder, its App.config pointed at the kit's servers and at folders under the
        /// test's folder, with the given settings; started under Mono as start.sh starts it.
        /// </summary>
        static Process StartClient(ServerKit kit, string arguments, params Tuple<string, string>[] more)
        {
            string client = Path.Combine(kit.Dir, "client");
            Directory.CreateDirectory(client);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var f in Directory.GetFiles(bin).Where(x => x.EndsWith(".dll") || x.EndsWith(".so") || x.EndsWith("CBTClient.exe")))
                File.Copy(f, Path.Combine(client, Path.GetFileName(f)));
            var config = XDocument.Load(Path.Combine(bin, "CBTClient.exe.config"));
            var settings = new[]
            {
                Tuple.Create("ThriftPort", kit.ThriftPort.ToString()), Tuple.Create("SignalRPort", kit.PushPort.ToString()),
                Tuple.Create("FileServerRsyncPort", kit.RsyncPort.ToString()), Tuple.Create("ReplyPath", Path.Combine(client, "Reply")),
                Tuple.Create("PagePath", Path.Combine(client, "Page")), Tuple.Create("ResourcePath", Path.Combine(client, "Resource"))
            };
            foreach (var s in settings.Concat(more))
                config.Descendants("add").Single(x => (string)x.Attribute("key") == s.Item1).SetAttributeValue("value", s.Item2);
            config.Save(Path.Combine(client, "CBTClient.exe.config"));

            var psi = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", Path.Combine(client, "CBTClient.exe"), arguments)) { UseShellExecute = false };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        static bool Wait(Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        // Through the start: one automation case logs in, starts, answers from the server's reply samples, walks the
        // questions, commits and exits; the server then holds the committed session and the marked replies.
        [Fact]
        public void AutomationCase_RunsThroughTheClient()
        {
            using (var kit = new ServerKit())
            {
                // A walk of 1.1 s a step.
                using (var p = StartClient(kit, "--auto " + ServerKit.Code, Tuple.Create("AutomationCase.SkipIntercation_Interval", "1100"),
                    Tuple.Create("AutomationCase.SkipRamdomIntercation_Count", "0")))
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
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(kit.Dir, "client", "Reply")));
            }
        }

        // Through the start: the programs App.config lists (here the file server's rsync) are reported to the
        // server while testing; the server's forced commit commits the test and ends the client.
        [Fact]
        public void MonitoredProgramsReported_AndForcedCommitEndsTheClient()
        {
            using (var kit = new ServerKit())
            using (var p = StartClient(kit, ServerKit.Code, Tuple.Create("ProcessMonitorTimer.Interval", "200"),
                Tuple.Create("ProcessMonitorTimer.MonitorProcessList", "QQ, rsync")))
            {
                try
                {
                    Assert.True(Wait(() => { lock (kit.State.Sync) return kit.State.Logs.Any(x => x.ActionType == TestActionTypeEnum.ProcessMonitor && x.ActionInfo.StartsWith("rsync(")); }), "no ProcessMonitor log");
                    string token = kit.State.CurrentSessions[ServerKit.Code];
                    Assert.True(Wait(() => kit.State.IsPushConnected(token)), "no push connection");
                    Assert.Equal("已推送", kit.Host.Command("Commit " + ServerKit.Code));
                    Assert.True(p.WaitForExit(60000), "the client stayed open after the forced commit");
                    Assert.Equal(TestSessionStatusEnum.Commit, kit.State.Sessions[token].Status);
                }
                finally { if (!p.HasExited) p.Kill(); }
            }
        }

        // Through the start: with the server's TestingEnvDetModeOption on, a screen below App.config's minimum shows its
        // message (answered with Enter) and ends the client before login.
        [Fact]
        public void EnvironmentCheckFailureEndsTheClientBeforeLogin()
        {
            using (var kit = new ServerKit())
            {
                kit.State.Settings["TestingEnvDetModeOption"] = "1";
                using (var p = StartClient(kit, ServerKit.Code, Tuple.Create("ScreenBoundWidthMin", "100000")))
                {
                    bool exited = false;
                    for (int i = 0; i < 60 && !(exited = p.WaitForExit(500)); i++)
                        Process.Start("xdotool", "mousemove --polar 0 0 key Return").WaitForExit();
                    if (!exited) p.Kill();
                    Assert.True(exited, "the client went on after the failed check");
                    Assert.Empty(kit.State.Logins);
                }
            }
        }
    }
}
