/*
 * Locks and unlocks the exam desktop. While locked, keyboard events from the shared hook are
 * filtered through WinKeyboard.IsShielded and WinTaskManager shielding is active. It can also
 * listen for Alt+F9 to stop the automation test manager.
 */
using SYNETOR.CBT.Core.ClientBiz.AutomationTest;
using SYNETOR.Infrastructure.OS;
using SYNETOR.Infrastructure.TSF;
using System;

namespace SYNETOR.CBT.Core.ClientBiz
{
    public class ExamContoller : IContoller
    {
        WinHookBase winHook;
        AutomationTestManager automationTestManager;
        public ExamContoller(WinHookBase winHook, AutomationTestManager automationTestManager)
        {
            this.winHook = winHook;
            this.automationTestManager = automationTestManager;
        }

        public void OnHookKeyboardEvent(object sender, WinHookEventArgs e)
        {
            var ks = KeyboardHookStruct.MakeFromWinMsg(e.WinMsg);

            // CallNext becomes false for a shielded key and true for any other.
            e.CallNext = !(WinKeyboard.IsShielded(ks));
        }
        public void LockScreen()
        {
            winHook.KeyboardEvent += new WinHookEventHandler(OnHookKeyboardEvent);
            WinTaskManager.StartShieldingAll();
            TSFWrapper.HideLangBar();
        }

        public void UnlockScreen()
        {
            WinTaskManager.StopShieldingAll();
            // Removing with a new delegate works because delegates for the same method and
            // instance compare equal. Each LockScreen call adds one subscription, so it needs one
            // matching UnlockScreen.
            winHook.KeyboardEvent -= new WinHookEventHandler(OnHookKeyboardEvent);
        }

        public void RegisterAutomationTestOnOff()
        {
            // This anonymous handler is not stored, so it stays attached for the hook's lifetime,
            // and each call adds another.
            winHook.KeyboardEvent += new WinHookEventHandler((object s, WinHookEventArgs e) =>
            {
                var ks = KeyboardHookStruct.MakeFromWinMsg(e.WinMsg);
                if (WinKeyboard.Is_Alt_F9(ks))
                {
                    automationTestManager.Stop();
                }
            });
        }

        public void RegisteAltF4ApplicationExit()
        {

        }

        public void RegisterShowClientData(System.Windows.Forms.Form clientForm, Action zoomoutForm)
        {

        }
    }
}
