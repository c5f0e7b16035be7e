/*
 * Builds the client's dependency-injection setup on a SimpleInjector container. It registers the
 * test engine, clock, page-action cache, the timers, the service and hook helpers, the automation
 * and login objects and two controllers, nearly all as singletons. It then attaches initializers
 * that copy optional appSettings values onto those objects when the container first creates them.
 * All of this must happen before anything is resolved, because SimpleInjector locks a container
 * once resolving starts. The IContoller choice is made at resolve time from ClientSetting, so it
 * follows whatever the settings hold when asked.
 */
using SYNETOR.CBT.Core.ClientBiz.AutomationTest;
using SYNETOR.CBT.Core.ClientBiz.Engine;
using SYNETOR.CBT.Core.ClientBiz.Engine.Timer;
using SYNETOR.CBT.Core.ClientBiz.TestTools;
using SYNETOR.CBT.Core.DomainService;
using SYNETOR.Infrastructure.OS;
using SYNETOR.Infrastructure.TSF;
using SimpleInjector;
using SimpleInjector.Extensions.ExecutionContextScoping;
using System;
using System.Configuration;

namespace SYNETOR.CBT.Core.ClientBiz
{
    public class ContainerHelper
    {
        /// <summary>
        /// Adds every registration to the given container and returns that same instance. Calling
        /// it twice on one container would register types twice, which SimpleInjector rejects by
        /// default.
        /// </summary>
        public static Container RegClientBizObject(Container container)
        {

            // Singleton means one instance per container, created on first request, so each
            // initializer below runs once for its type.
            container.Register<TestEngine>(Lifestyle.Singleton);
            container.Register<TestClock>(Lifestyle.Singleton);
            container.Register<PageActionCache>(Lifestyle.Singleton);

            // The timers are singletons too, so every consumer shares one instance and the
            // interval read for it.
            container.Register<CommitCandidateReplyTimer>(Lifestyle.Singleton);
            container.Register<CommitPageActionTimer>(Lifestyle.Singleton);
            container.Register<CommitUsedTimeTimer>(Lifestyle.Singleton);
            container.Register<HeartBeatTimer>(Lifestyle.Singleton);
            container.Register<RsyncUploadTimer>(Lifestyle.Singleton);
            container.Register<SyncReplyFromViewTimer>(Lifestyle.Singleton);
            container.Register<DetermineFileOperationReplyStateTimer>(Lifestyle.Singleton);
            container.Register<ProcessMonitorTimer>(Lifestyle.Singleton);
            container.Register<InputRecordTimer>(Lifestyle.Singleton);

            // ServiceInvoke is built by a delegate that hands it the container itself, so it can
            // resolve other registrations later. The delegate runs only once because of the
            // singleton lifestyle.
            container.Register<ServiceInvoke>(() => { return new ServiceInvoke(container); }, Lifestyle.Singleton);
            // The hook comes from WinHookFactory rather than a constructor. The single instance is
            // shared, so every KeyboardEvent subscriber, such as ExamContoller, attaches to the
            // same hook.
            container.Register<WinHookBase>(() => { return WinHookFactory.MakeWinSysHook(); }, Lifestyle.Singleton);

            container.Register<AutomationCase>(Lifestyle.Singleton);
            container.Register<AutomationTestManager>(Lifestyle.Singleton);
            container.Register<ClientSetting>(Lifestyle.Singleton);
            container.Register<ClientPathDefine>(Lifestyle.Singleton);
            container.Register<LoginEngine>(Lifestyle.Singleton); 
            // Anything asking for ITestToolCollection receives the one TestToolCollection
            // instance.
            container.Register<ITestToolCollection, TestToolCollection>(Lifestyle.Singleton);

             container.Register<ExamContoller>(Lifestyle.Singleton);
            container.Register<DevContoller>(Lifestyle.Singleton);
            // No lifestyle is given, so SimpleInjector's default transient lifestyle applies and
            // this delegate runs on every request, while the controllers it returns are
            // singletons. Loaded is checked first: DevMode=true with Loaded=false still gives
            // ExamContoller, and only Loaded=true with DevMode=true gives DevContoller.
            container.Register<IContoller>(() =>
            {
                if (container.GetInstance<ClientSetting>().Loaded && container.GetInstance<ClientSetting>().DevMode )
                    return container.GetInstance<DevContoller>();
                else
                    return container.GetInstance<ExamContoller>();
            });


            // An initializer runs after the container creates an instance and before handing it
            // out. Each one below overwrites a property only when its key exists and is non-empty;
            // a missing key returns null, so the object's own default stays. ProjectName uses the
            // unprefixed key "ProjectName".
            container.RegisterInitializer<ClientSetting>(x =>
            {
                var value = string.Empty;
                value = ConfigurationManager.AppSettings[string.Format("{0}", "ProjectName")];
                if (!string.IsNullOrEmpty(value))
                    x.ProjectName = value;
            });
            // Keys follow the pattern TypeName.Property, e.g. "TestEngine.EncryptSysFiles".
            // Convert.ToBoolean accepts only "true" or "false" in any case, so "1" or "yes" throws
            // FormatException while the singleton is being created.
            container.RegisterInitializer<TestEngine>(x =>
            {
                var value = string.Empty;
                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "TestEngine", "EncryptSysFiles")];
                if (!string.IsNullOrEmpty(value))
                    x.EncryptSysFiles = Convert.ToBoolean(value);

                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "TestEngine", "SignMaterialFile")];
                if (!string.IsNullOrEmpty(value))
                    x.SignMaterialFile = Convert.ToBoolean(value);

                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "TestEngine", "CreatePageInMemory")];
                if (!string.IsNullOrEmpty(value))
                    x.CreatePageInMemory = Convert.ToBoolean(value);
            });
            // One bad value throws out of the initializer, so the settings after it in the same
            // block are not applied.
            container.RegisterInitializer<CommitCandidateReplyTimer>(x =>
            {
                var value = string.Empty;
                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "CommitCandidateReplyTimer", "MarkBeforeCommit")];
                if (!string.IsNullOrEmpty(value))
                    x.MarkBeforeCommit =Convert.ToBoolean(value);
                // Convert.ToInt32 throws FormatException for text such as "5s" and
                // OverflowException above 2147483647, so the value must be a plain integer like
                // "1000".
                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "CommitCandidateReplyTimer", "Interval")];
                if (!string.IsNullOrEmpty(value))
                    x.Interval = Convert.ToInt32(value);
            });
            container.RegisterInitializer<CommitPageActionTimer>(x =>
            {
                var value = string.Empty;
                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "CommitPageActionTimer", "Interval")];
                if (!string.IsNullOrEmpty(value))
                    x.Interval = Convert.ToInt32(value);
            });
            container.RegisterInitializer<CommitUsedTimeTimer>(x =>
            {
                var value = string.Empty;
                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "CommitUsedTimeTimer", "Interval")];
                if (!string.IsNullOrEmpty(value))
                    x.Interval = Convert.ToInt32(value);
            });
            container.RegisterInitializer<HeartBeatTimer>(x =>
            {
                var value = string.Empty;
                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "HeartBeatTimer", "Interval")];
                if (!string.IsNullOrEmpty(value))
                    x.Interval = Convert.ToInt32(value);
            });
            
            // Four independent integer keys; any subset may be set, and each missing one leaves
            // its default untouched.
            container.RegisterInitializer<RsyncUploadTimer>(x =>
            {
                var value = string.Empty;
                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "RsyncUploadTimer", "Interval")];
                if (!string.IsNullOrEmpty(value))
                    x.Interval = Convert.ToInt32(value);

                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "RsyncUploadTimer", "MaxCount")];
                if (!string.IsNullOrEmpty(value))
                    x.MaxCount = Convert.ToInt32(value);

                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "RsyncUploadTimer", "MaxLength")];
                if (!string.IsNullOrEmpty(value))
                    x.MaxLength = Convert.ToInt32(value);

                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "RsyncUploadTimer", "MaxFileLength")];
                if (!string.IsNullOrEmpty(value))
                    x.MaxFileLength = Convert.ToInt32(value);
            });

            container.RegisterInitializer<SyncReplyFromViewTimer>(x =>
            {
                var value = string.Empty;
                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "SyncReplyFromViewTimer", "Interval")];
                if (!string.IsNullOrEmpty(value))
                    x.Interval = Convert.ToInt32(value);
            });
            container.RegisterInitializer<DetermineFileOperationReplyStateTimer>(x =>
            {
                var value = string.Empty;
                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "DetermineFileOperationReplyStateTimer", "Interval")];
                if (!string.IsNullOrEmpty(value))
                    x.Interval = Convert.ToInt32(value);
            });
            container.RegisterInitializer<ProcessMonitorTimer>(x =>
            {
                var value = string.Empty;
                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "ProcessMonitorTimer", "Interval")];
                if (!string.IsNullOrEmpty(value))
                    x.Interval = Convert.ToInt32(value);
            });
            // TimeSlotLength is read before Interval, so an invalid TimeSlotLength stops Interval
            // from being applied.
            container.RegisterInitializer<InputRecordTimer>(x =>
            {
                var value = string.Empty;
                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "InputRecordTimer", "TimeSlotLength")];
                if (!string.IsNullOrEmpty(value))
                    x.TimeSlotLength = Convert.ToInt32(value);

                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "InputRecordTimer", "Interval")];
                if (!string.IsNullOrEmpty(value))
                    x.Interval = Convert.ToInt32(value);
            });
            // Keys use the property names exactly as spelled, including SkipIntercation_Interval
            // and SkipRamdomIntercation_Count, so config entries must match that spelling.
            container.RegisterInitializer<AutomationCase>(x =>
            {
                var value = string.Empty;
                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "AutomationCase", "SkipForm_Interval")];
                if (!string.IsNullOrEmpty(value))
                    x.SkipForm_Interval = Convert.ToInt32(value);

                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "AutomationCase", "SkipIntercation_Interval")];
                if (!string.IsNullOrEmpty(value))
                    x.SkipIntercation_Interval = Convert.ToInt32(value);

                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "AutomationCase", "SkipRamdomIntercation_Count")];
                if (!string.IsNullOrEmpty(value))
                    x.SkipRamdomIntercation_Count = Convert.ToInt32(value);

                value = ConfigurationManager.AppSettings[string.Format("{0}.{1}", "AutomationCase", "AgainCreateSessionType")];
                if (!string.IsNullOrEmpty(value))
                    x.AgainCreateSessionType = Convert.ToInt32(value);
            });

            // Returning the argument lets a caller write container =
            // ContainerHelper.RegClientBizObject(new Container()).
            return container;
        }
    }
}
