using System.IO;
using System.Linq;
using SYNETOR.CBT.Core.ClientBiz;
using SYNETOR.CBT.Core.ClientBiz.AutomationTest;
using SYNETOR.CBT.Core.ClientBiz.Utils;
using Xunit;

namespace Tests.ClientBiz
{
    public class UtilTests : System.IDisposable
    {
        private readonly ClientKit kit = new ClientKit();
        public void Dispose() { kit.Dispose(); }

        // File attributes of the candidate folder saved with the upload and restored on resume.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FileAttrProcessor_RestoresSavedAttributes(bool encrypt)
        {
            var root = Path.Combine(kit.Dir, "root");
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            var file = Path.Combine(root, "sub", "a.txt");
            File.WriteAllText(file, "a");
            File.SetAttributes(file, FileAttributes.ReadOnly);
            File.WriteAllText(Path.Combine(root, "gone.txt"), "");
            var saved = Path.Combine(kit.Dir, "sys", "FileAttr.cfg");

            FileAttrProcessor.Save(root, saved, encrypt);
            Assert.Equal(!encrypt, File.ReadAllText(saved).Contains("a.txt"));
            File.SetAttributes(file, FileAttributes.Normal);
            // Entries whose file is gone are skipped.
            File.Delete(Path.Combine(root, "gone.txt"));
            FileAttrProcessor.Load(root, saved);
            Assert.True(File.GetAttributes(file).HasFlag(FileAttributes.ReadOnly));
        }

        // The check code keeps the last eight digits of the weighted sum.
        [Theory]
        [InlineData("12", "999990", "14000072")]
        [InlineData("123", "1", "53111092")]
        public void GenerateCheckCode_WeighsTestCodeAndCenter(string testCode, string centerCode, string expected)
        {
            Assert.Equal(expected, new LoginEngine(null, null, null, null).GenerateCheckCode(testCode, centerCode));
        }

        // The first case runs now, the rest on the next start; Alt+F9 stops the chain.
        [Fact]
        public void AutomationTestManager_TakesTheFirstCaseAndKeepsTheRest()
        {
            var automationCase = new AutomationCase();
            var manager = new AutomationTestManager(automationCase);
            manager.InitParameter(new[] { "--checkserver" });
            Assert.Null(automationCase.CandidateCode);
            manager.InitParameter(new[] { "--auto", "C1,C2,C3" });
            Assert.Equal(new object[] { "C1", "C2,C3", true }, new object[] { automationCase.CandidateCode, automationCase.UnExecutedAutomationCase, automationCase.Next });
            manager.Stop();
            Assert.Equal(new object[] { false, null }, new object[] { automationCase.Next, automationCase.UnExecutedAutomationCase });
        }

        [Fact]
        public void UnpackFiles_ReplacesTheFolderContent()
        {
            var path = Path.Combine(kit.Dir, "unpack");
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, "old.txt"), "old");
            new ClientPathDefine().UnpackFiles(ClientKit.Zip("new.txt", "new"), path);
            Assert.Equal(new[] { "new.txt" }, Directory.GetFiles(path).Select(Path.GetFileName));
        }
    }
}
