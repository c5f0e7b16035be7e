/*
 * Runs a candidate's login to a test: it looks up the candidate test and photo by code, logs the
 * machine in under that code, decides whether the test session is resumed or restarted, then has
 * TestEngine create or resume the session and opens a SignalR connection. The resume-or-restart
 * choice comes from the server's authorization answer or from a second-login password. State
 * passes between calls through the public properties, so InitTestCandidateInfo must run first and
 * LoginLSession before anything that reads LoginSession. Every remote call goes through
 * ServiceInvoke with a lambda that writes into a property or a local. The class also checks a
 * test-room administrator password and derives a numeric check code.
 */
using SYNETOR.CBT.Core.ClientBiz.Engine;
using SYNETOR.CBT.Core.ClientBiz.SignalR;
using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.CBT.Core.DomainService;
using SYNETOR.CBT.Core.DomainService.Interface;
using SYNETOR.CBT.Core.SignalR.Client;
using SYNETOR.QB.DomainModel.PaperBind;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace SYNETOR.CBT.Core.ClientBiz
{
    public class LoginEngine
    {
        /// <summary>
        /// Created once, on the first BeforeTesting call, and reused after that.
        /// </summary>
        SignalRClient _sClient;
        ServiceInvoke _serviceInvoke;
        TestEngine _testEngine;
        ClientPathDefine _clientPathDefine;
        ClientSetting _clientSetting;
        public LoginSession LoginSession { get; set; }
        public TestSession TestSession { get; set; }
        public CandidateTest CandidateTest { get; set; }
        public Image CandidatePhoto { get; set; }

        public LoginEngine(ServiceInvoke serviceInvoke, TestEngine testEngine, ClientPathDefine clientPathDefine, ClientSetting clientSetting )
        {
            _serviceInvoke = serviceInvoke;
            _testEngine = testEngine;
            _clientPathDefine = clientPathDefine;
            _clientSetting = clientSetting;
        }

        public void InitTestCandidateInfo(string candidateTestCode)
        {
            // The lambda assigns CandidateTest directly, so a null result is caught by the check
            // below.
            _serviceInvoke.Invoke<ICandidateService>(x => CandidateTest = x.GetCandidateTest(candidateTestCode));
            if (CandidateTest == null)
                throw new System.Exception("candidate_not_found");

            _serviceInvoke.Invoke<ICandidateService>(x => {
                // A null photo leaves CandidatePhoto unchanged, so it can still hold an earlier
                // candidate's image.
                var photo = x.GetCandidatePhoto(CandidateTest.Candidate.Photo);
                if (photo != null)
                {
                    // The image reads from its stream for as long as it lives, so the stream stays open.
                    Image tmpimage = Image.FromStream(new MemoryStream(photo));
                    CandidatePhoto = tmpimage;
                }
            }
            );
        }

        public void LoginLSession()
        {
            // Logs in again only when there is no session or the session belongs to another
            // candidate test; otherwise the engine's reply path and CandidateTest are left as they
            // were.
            if (LoginSession == null || LoginSession.AccountCode != CandidateTest.Code)
            {
                _serviceInvoke.Invoke<ILoginService>(x => LoginSession = x.LoginByCandidateTestCode(SYNETOR.CBT.Core.ClientBiz.Utils.LocalComputer.GetComputerInfo(_clientSetting.ServerHost, _clientSetting.FileServerHost), CandidateTest.Code));
                _testEngine.CandidateReplyPath = System.IO.Path.Combine(_clientPathDefine.ReplyPath, CandidateTest.Code);
                _testEngine.CandidateTest = CandidateTest;
            }
        }
        public string ValidCurrentTSession()
        {
            string loginTsType = string.Empty;
            // The session is fetched only once; later calls reuse the cached TestSession.
            if (TestSession == null)
                _serviceInvoke.Invoke<ITestSessionService>(x => TestSession = x.CurrentTestSession(CandidateTest.Code));

            // With a current session the result comes from the authorization service, and a
            // refusal or unexpected answer throws; without a session the test is restarted.
            if (TestSession != null)//抢登录判断
            {
                loginTsType = TakeAuthorization(true);
            }
            else
                loginTsType = "TestingRestartPassword";

            return loginTsType;
        }
        public string TakeAuthorization(bool throwError = true)
        {
            string loginTsType = string.Empty;
            // Starts as a refusal, so if the service call never assigns it the result counts as
            // refused.
            var resultkv = new KeyValuePair<bool, string>(false, string.Empty);
            _serviceInvoke.Invoke<IAuthorizationTokenService>(x =>
                resultkv = x.TakeAuthorization(CandidateTest.Code, AuthorizationType.LoginTestSessionAuthorization)
                 );
            if (!resultkv.Key)
            {
                if (throwError)
                    throw new System.Exception("testsession_exist");
            }
            else
            {
                // "1" maps to resume and "2" to restart; with throwError false, a refusal or any
                // other value returns an empty string.
                if (resultkv.Value == "1")
                    loginTsType = "TestingResumePassword";
                else if (resultkv.Value == "2")
                    loginTsType = "TestingRestartPassword";
                else
                {
                    if (throwError)
                        throw new System.Exception(string.Format("错误的二次登陆参数:{0}", resultkv.Value));
                }
            }
            return loginTsType;
        }
        public string GetLoginTestSessionType(string password)
        {
            string loginTestSessionType = string.Empty;

            if (LoginSession == null)
                throw new System.Exception("未执行登录操作");
            _serviceInvoke.Invoke<ISettingService>(x =>
            {
                // The resume password is checked first, so if both settings hold the same value a
                // match resumes.
                if (x.Value("TestingResumePassword") == password)
                    loginTestSessionType = "TestingResumePassword";
                else if (x.Value("TestingRestartPassword") == password)
                    loginTestSessionType = "TestingRestartPassword";
                else
                    throw new System.Exception("二次登录密码错误");
            }
            );
            return loginTestSessionType;
        }
        public void LoginTestSession(string loginTestSessionType, string paperSid = null, BindResult bindResult = null)
        {
            // paperSid and bindResult are used only when restarting; resuming relies on
            // LoginSession.Sid alone.
            if (loginTestSessionType == "TestingRestartPassword")
            {
                _testEngine.CreateNewTestSession(LoginSession.Sid, paperSid, bindResult);
            }
            else if (loginTestSessionType == "TestingResumePassword")
            {
                _testEngine.ResumeTestSession(LoginSession.Sid);
            }
            else
                throw new System.Exception(string.Format("错误的二次登陆参数:{0}",loginTestSessionType));
        }

        public void BeforeTesting(bool saveFileAttrFlag, string[] monitorProcessList)
        {
            _testEngine.ProcessMonitorTimer.SetMonitorProcessList(monitorProcessList);
            _testEngine.RsyncUploadTimer.SaveFileAttrFlag = saveFileAttrFlag;

            if (_sClient == null)
            {
                // This reads LoginSession.Sid, so LoginLSession must have run first.
                _sClient = new SignalRClient(new SignalRClientImp(_testEngine, _clientSetting), SignalRClient.FormatSignalRURI(_clientSetting.ServerHost, _clientSetting.SignalRPort), LoginSession.Sid);
                _sClient.Connect();
            }
        }

        public void ValidTestRoom(string password)
        {
            _serviceInvoke.Invoke<ISettingService>((x =>
            {
                var orgLevelList = x.GetOrgLevelByPassword(password);
                // An empty list means no level matched the password; a list without TestRoom means
                // the password belongs to another level.
                if (orgLevelList.Count == 0)
                    throw new System.Exception("考场管理员密码错误");
                else if (!orgLevelList.Contains(OrgLevelEnum.TestRoom))
                    throw new System.Exception("不具备考场管理员权限");
            }));
        }

        public string GenerateCheckCode(string testCode, string testCenterCode)
        {
            int len = 8;
            // Math.Abs keeps the value positive for centre codes above 999999, and non-numeric
            // codes make int.Parse throw. D6 zero-pads to six digits; for example, "123456" gives
            // "876543".
            int complement = Math.Abs(int.Parse("999999") - int.Parse(testCenterCode));
            string complementText = string.Format("{0:D6}", complement);
            string digits = testCode + complementText;

            long result = 0;
            // Each digit is weighted by its 1-based position from the left and by its place value.
            // For example, testCode "12" with complement "876543" gives digits "12876543" and the
            // sum 1·1·10^7 + 2·2·10^6 + 8·3·10^5 + 7·4·10^4 + 6·5·10^3 + 5·6·10^2 + 4·7·10 + 3·8 =
            // 16713304.
            for (int i = 0; i < digits.Length; i++)
            {
                int index = i + 1;
                // A non-digit character in testCode makes Convert.ToInt64 throw.
                result += (Convert.ToInt64(digits[i].ToString()) * Convert.ToInt64(Math.Pow(10, (digits.Length - index))) * index);
            }

            string resultText = Convert.ToString(result);
            // Keeps the last eight characters, or the whole text when it is shorter.
            return resultText.Substring(resultText.Length > len ? resultText.Length - len : 0, resultText.Length > len ? len : resultText.Length);
        }
    }
}
