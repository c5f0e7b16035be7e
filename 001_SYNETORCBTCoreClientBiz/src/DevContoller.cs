/*
 * Adds developer keyboard shortcuts through a global keyboard hook: Alt+F4 exits the application,
 * Alt+F9 stops automated testing, and Alt+F10 (only while the client form is shown) runs the
 * caller's zoomoutForm action and opens two diagnostic windows over the test engine. The two
 * windows are kept in fields, created on first use and recreated only after they have been
 * disposed. Selecting a timer in the timer window shows that object's properties in the paper
 * window. Each Register method adds a new handler, so calling one twice makes its shortcut fire
 * twice.
 */
using SYNETOR.CBT.Core.ClientBiz.AutomationTest;
using SYNETOR.CBT.Core.ClientBiz.Engine;
using SYNETOR.CBT.Core.ClientBiz.UI;
using SYNETOR.Infrastructure.OS;
using SYNETOR.Infrastructure.TSF;
using System;

namespace SYNETOR.CBT.Core.ClientBiz
{
    public class DevContoller : IContoller
    {
        WinHookBase winHook;
        AutomationTestManager automationTestManager;
        /// <summary>
        /// Both forms stay null until the first Alt+F10; later presses reuse them unless they have
        /// been closed and disposed.
        /// </summary>
        PaperInfoForm paperInfoForm = null;
        TimerMngForm timerMngForm = null;

        TestEngine testEngine;

        public DevContoller(WinHookBase winHook, AutomationTestManager automationTestManager,TestEngine testEngine)
        {
            this.winHook = winHook;
            this.automationTestManager = automationTestManager;
            this.testEngine = testEngine;
        }

        private void OnHookKeyboardEventAltF4(object sender, WinHookEventArgs e)
        {
            if (WinKeyboard.Is_Alt_F4(KeyboardHookStruct.MakeFromWinMsg(e.WinMsg)))
            {
                // The event is marked with CallNext false before the application exits.
                e.CallNext = false;
                System.Windows.Forms.Application.Exit();
            }
        }
        public void LockScreen()
        {
        }

        public void UnlockScreen()
        {

        }

        public void RegisterAutomationTestOnOff()
        {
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
            winHook.KeyboardEvent += new WinHookEventHandler(OnHookKeyboardEventAltF4);
        }

        public void RegisterShowClientData(System.Windows.Forms.Form clientForm,Action zoomoutForm)
        {
            WinHookEventHandler funShowClientData = new WinHookEventHandler((object s, WinHookEventArgs e) =>
            {
                var ks = KeyboardHookStruct.MakeFromWinMsg(e.WinMsg);
                if (WinKeyboard.Is_Alt_F10(ks))
                {
                    zoomoutForm();
                    ShowClientData();
                }
            });
            // The Alt+F10 handler is attached only while the client form is on screen and is
            // removed when that form closes, so the hook stops reaching the form after it is gone.
            clientForm.Shown += (object s, EventArgs e) => { winHook.KeyboardEvent += funShowClientData; };
            clientForm.FormClosed += (object s, System.Windows.Forms.FormClosedEventArgs e) => { winHook.KeyboardEvent -= funShowClientData; };
        }
        private void ShowClientData()
        {

            // This is the working area of the screen that contains point (0,0).
            var workingArea = System.Windows.Forms.Screen.GetWorkingArea(System.Drawing.Point.Empty);
            var timerMngHeight = 300;

            if (paperInfoForm == null || paperInfoForm.IsDisposed)
            {
                paperInfoForm = new PaperInfoForm(testEngine);
                paperInfoForm.Execute();
               
                // The paper window sits at the working area's top-left corner and spans its full
                // height.
                paperInfoForm.Location = new System.Drawing.Point(workingArea.X, workingArea.Y);
                paperInfoForm.Height = workingArea.Height;
            }

            if (timerMngForm == null || timerMngForm.IsDisposed)
            {
                timerMngForm = new TimerMngForm(testEngine);
                timerMngForm.Execute();
                timerMngForm.TimerSelectedEvent += (s, e) =>
                {
                    // The sender carries a Tuple of (string, object); a sender of any other type
                    // makes this cast throw.
                    var t = (Tuple<string, object>)s;
                    // This reads the paperInfoForm field when the event fires, so a recreated
                    // paper window still receives selections.
                    paperInfoForm.ShowObjProperty(t.Item2, t.Item1);
                };

                // The timer window fills the width to the right of the paper window and lines up
                // with its bottom edge. For example, a 1920x1040 working area at (0,0) and a
                // 400-wide paper window give a 1520x300 timer window at (400, 740).
                timerMngForm.Width = workingArea.Width - paperInfoForm.Width - paperInfoForm.Location.X;
                timerMngForm.Height = timerMngHeight;
                timerMngForm.Location = new System.Drawing.Point(paperInfoForm.Width + paperInfoForm.Location.X, paperInfoForm.Height + paperInfoForm.Location.Y - timerMngHeight);

            }
        }
    }
}
