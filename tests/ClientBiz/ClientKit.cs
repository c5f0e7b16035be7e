using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Text;
using SimpleInjector;
using SYNETOR.CBT.Core.ClientBiz;
using SYNETOR.CBT.Core.ClientBiz.Engine;
using SYNETOR.CBT.Core.DomainModel;
using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.CBT.Core.DomainModel.Enum;
using SYNETOR.CBT.Core.DomainService.Interface;
using SYNETOR.QB.DomainModel;
using SYNETOR.QB.DomainModel.Entity;
using SYNETOR.QB.DomainModel.Mark;
using SYNETOR.QB.DomainModel.PaperBind;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using QB = SYNETOR.QB.DomainModel.Entity;

namespace Tests.ClientBiz
{
    /// <summary>The client's container (ContainerHelper) over in-process exam services, a question-bank paper and a temp folder.</summary>
    public class ClientKit : IDisposable
    {
        /// <summary>
        /// A fresh folder per kit, so tests running side by side share no files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "cbt-" + Guid.NewGuid().ToString("N"));
        public readonly FakeServer Server = new FakeServer();
        public readonly Container Container = new Container();

        public ClientKit()
        {
            Directory.CreateDirectory(Dir);
            // All five service interfaces map to one FakeServer, so whatever one service records,
            // the others see too; SimpleInjector rejects a second registration of the same type
            // unless the container allows overriding.
            ContainerHelper.RegClientBizObject(Container);
            Container.RegisterSingleton<ITestSessionService>(Server);
            Container.RegisterSingleton<ILoginService>(Server);
            Container.RegisterSingleton<ISettingService>(Server);
            Container.RegisterSingleton<ITestReplyService>(Server);
            Container.RegisterSingleton<ITestLogService>(Server);
        }

        public void Dispose()
        {
            // An IOException, such as a file still in use, leaves the folder behind rather than
            // failing the test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        public TestEngine Engine { get { return Container.GetInstance<TestEngine>(); } }

        /// <summary>Creates a new session on <see cref="Paper"/> the way LoginEngine does after login.</summary>
        public TestEngine NewSession(PaperAdaptiveData adaptive = null, List<Reply> replys = null)
        {
            var engine = Engine;
            // The folder's last segment matches the candidate code set below.
            engine.CandidateReplyPath = Path.Combine(Dir, "Reply", "C001");
            engine.PaperPagePath = Path.Combine(Dir, "Page");
            engine.PaperResourcePath = Path.Combine(Dir, "Resource");
            engine.CandidateTest = new CandidateTest { Code = "C001", TestCenter = "T1", TestRoom = "R1", TestOpen = "O1" };
            // Must be set before CreateNewTestSession, because every session call on FakeServer
            // returns this object.
            Server.Session = new TestSession
            {
                LoginToken = "token", CandidateTestCode = "C001", SubjectCode = "S", TestPaperSid = "TP1", LoginSession = new LoginSession(),
                TestPaper = new TestPaper { Sid = "TP1", Paper = Paper(), AdaptiveResult = adaptive, Replys = replys }
            };
            // The token matches Session.LoginToken.
            engine.CreateNewTestSession("token");
            return engine;
        }

        /// <summary>
        /// Spliced as attributes into the FindParams element of I3's ScoreXml.
        /// </summary>
        public const string Flags = "BeginFlag='/**********found**********/' EndFlag='/**********end**********/' Seq='1'";

        /// <summary>A C program whose found block holds one line.</summary>
        public static string CSource(string line)
        {
            return "int main() {\r\n//*****found*****\r\n" + line + "\r\n/**********end**********/\r\n}\r\n";
        }

        /// <summary>
        /// One part with sections SA (I1: choice X1 on key B for 2, with a page file; I2: texts X2, X3 in two sub items on
        /// keys x, y for 1 each) and SB (I3: programming X4 on main.c for 10, with a material zip holding readme.txt).
        /// </summary>
        public static QB.Paper Paper()
        {
            var i1 = Item("I1", Sub("S1", 1, SubItemType.Normal, null, Inter("X1", 1, new InteractionChoice { Options = { "a", "b", "c" } })));
            // InteractionSeq refers to the interaction's SeqInItem, here X1's 1.
            i1.MarkStandardList.Add(Rules("M1", new MarkRule { InteractionSeq = 1, Keys = { "B" }, Points = 2 }));
            // The resource targets the interaction X1; R2 below targets the sub item S4.
            i1.ResourceList.Add(new ItemResource { Sid = "R1", TargetSid = "X1", ResourceType = ResourceType.PositiveFile, FileExt = ".txt", ResourceDataObj = new ResourceData { Data = Encoding.UTF8.GetBytes("figure") } });
            var i2 = Item("I2", Sub("S2", 1, SubItemType.Normal, null, Inter("X2", 1, new InteractionText())), Sub("S3", 2, SubItemType.Normal, null, Inter("X3", 2, new InteractionText())));
            // SeqInItem numbers run across the whole item, so X2 and X3 in different sub items are
            // 1 and 2.
            i2.MarkStandardList.Add(Rules("M2", new MarkRule { InteractionSeq = 1, Keys = { "x" }, Points = 1 }, new MarkRule { InteractionSeq = 2, Keys = { "y" }, Points = 1 }));
            var i3 = Item("I3", Sub("S4", 1, SubItemType.FileOperation, new SubItemFileOperation { FileOperationType = FileOperationType.Programming }, Inter("X4", 1, new InteractionFileOperation())));
            i3.MarkStandardList.Add(new ItemMarkStandard
            {
                Sid = "M3", InteractionSeqList = { 1 },
                MarkStandardInterface = new FileOperationMarkStandard
                {
                    FullPoints = 10, DetermineFiles = { "main.c" },
                    ScoreXml = "<Quest QuestCode='Q1' SubjectType='C'><G FileName='main.c' DetermineFile='main.c'><P ProgType='ProgText'><MarkRuleGroup><FindParams "
                        + Flags + "/><StdAnswer AnsType='1'><Value>x=2.5;</Value></StdAnswer></MarkRuleGroup></P></G></Quest>"
                }
            });
            i3.ResourceList.Add(new ItemResource { Sid = "R2", TargetSid = "S4", ResourceType = ResourceType.Material, FileExt = ".zip", ResourceDataObj = new ResourceData { Data = Zip("readme.txt", "read me") } });
            var paper = new QB.Paper { Sid = "P1", Code = "P1", Name = "paper", Duration = 60 };
            paper.Parts.Add(new Part { Sid = "PA", SectionParts = { Section("SA", i1, i2), Section("SB", i3) } });
            // Parts[0] is PA, SectionParts[1] is SB, and its one set holds I3, so I3's holder gets
            // 5 points against the 10 of the item and of its mark standard.
            paper.Parts[0].SectionParts[1].SetParts[0].ItemHolders[0].FullPoints = 5;
            return paper;
        }

        static SectionPart Section(string sid, params QB.Item[] items)
        {
            var set = new SetPart();
            // One set per section, holding the items in the order given.
            foreach (var item in items) set.ItemHolders.Add(new ItemHolder { BoundedItem = item });
            return new SectionPart { Sid = sid, Name = sid, SetParts = { set } };
        }

        static QB.Item Item(string sid, params QB.SubItem[] subs)
        {
            return new QB.Item { Sid = sid, Code = sid, FullPoints = 10, SubItemList = new List<QB.SubItem>(subs) };
        }

        static QB.SubItem Sub(string sid, int seq, SubItemType type, ConcreteSubItem concrete, QB.Interaction interaction)
        {
            return new QB.SubItem { Sid = sid, Seq = seq, SubItemType = type, ConcreteSubItem = concrete, InteractionList = { interaction } };
        }

        static QB.Interaction Inter(string sid, int seqInItem, ConcreteInteraction concrete)
        {
            return new QB.Interaction { Sid = sid, SeqInItem = seqInItem, Prompt = sid, ConcreteInteraction = concrete };
        }

        static ItemMarkStandard Rules(string sid, params MarkRule[] rules)
        {
            var standard = new ItemMarkStandard { Sid = sid, MarkStandardInterface = new RulesMarkStandard<ScoreFeedBack> { Rules = new List<MarkRule>(rules) } };
            // The interaction list is built from the rules, so a seq shared by two rules is listed
            // twice.
            foreach (var rule in rules) standard.InteractionSeqList.Add(rule.InteractionSeq);
            return standard;
        }

        public static byte[] Zip(string name, string text)
        {
            using (var ms = new MemoryStream())
            {
                // The archive writes its central directory when disposed, so it must be closed
                // before ToArray; the inner writer closes first to flush the entry.
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    writer.Write(text);
                // ToArray still works after the archive has closed the MemoryStream.
                return ms.ToArray();
            }
        }
    }

    /// <summary>In-process exam services that record what the client sends.</summary>
    public class FakeServer : ITestSessionService, ILoginService, ISettingService, ITestReplyService, ITestLogService
    {
        public TestSession Session;
        public readonly List<Reply> Replys = new List<Reply>();
        public readonly List<PageAction> PageActions = new List<PageAction>();
        public readonly List<TestLog> Logs = new List<TestLog>();
        /// <summary>
        /// Null until CloseTestSession is called; afterwards it holds only the last call's value.
        /// </summary>
        public float? ClosedFullScore;
        public bool LoggedOut;

        /// <summary>
        /// Every session lookup returns Session whatever the arguments, including null if it was
        /// never set.
        /// </summary>
        public TestSession CurrentTestSession(string a) => Session;
        public TestSession CreateNewTestSession(string a, string b, BindResult c, string d) => Session;
        public TestSession ResumeTestSession(string a, string b) => Session;
        public TestSession ResumeTestSessionWithReselect(string a, string b, BindResult c, string d) => Session;
        /// <summary>
        /// Returns a new object with status Testing; Session itself is left unchanged.
        /// </summary>
        public TestSession StartTestSession(string a) => new TestSession { Status = TestSessionStatusEnum.Testing, TestBeginTime = DateTime.Now };
        public void AddTime(string a, int b, bool c) { }
        public void UpdateUsedTime(string a, int b) { }
        public void CloseTestSession(string a, TestSessionStatusEnum b, float? fullScore) { ClosedFullScore = fullScore; }
        /// <summary>
        /// Always null.
        /// </summary>
        public LoginSession LoginByCandidateTestCode(LoginComputerInfo a, string b) => null;
        public void UpdateSignalTime(string a) { }
        public void Logout(string a, LoginSessionCloseMode closeMode) { LoggedOut = true; }
        public NameValueCollection Values(List<string> a) => new NameValueCollection();
        /// <summary>
        /// Every setting reads as null and Values is always empty, so the client sees no server
        /// settings.
        /// </summary>
        public string Value(string a) => null;
        public TestModeEnum? GetTestMode() => null;
        public List<OrgLevelEnum> GetOrgLevelByPassword(string a) => new List<OrgLevelEnum>();
        public List<PageAction> GetPageActions(string a) => new List<PageAction>();
        /// <summary>
        /// The recording lists are locked on themselves; readers should take the same lock while
        /// calls may still arrive.
        /// </summary>
        public void SavePageActions(List<PageAction> a) { lock (PageActions) PageActions.AddRange(a); }
        public void SaveCandidateReply(List<Reply> a, string b) { lock (Replys) Replys.AddRange(a); }
        public void Add(TestLog a) { lock (Logs) Logs.Add(a); }
    }
}
