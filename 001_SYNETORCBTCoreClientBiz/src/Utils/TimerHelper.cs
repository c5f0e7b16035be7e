/*
 * Runs an action once after a delay on a WinForms timer. The Tick handler stops the timer before
 * invoking, so the action runs once on the UI thread.
 */
using System;
using System.Windows.Forms;

namespace SYNETOR.CBT.Core.ClientBiz.Utils
{
    public static class TimerHelper
    {
        public static void Once(Action action, int interval = 500)
        {
            var timer = new Timer();
            timer.Interval = interval;
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }
    }
}
