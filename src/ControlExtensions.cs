/*
 * Runs an action on the control's UI thread: it marshals the call through the control's Invoke
 * when off that thread, runs it directly otherwise, and skips a null control.
 */
using System;
using System.Windows.Forms;

namespace SolmeMex
{
    public static class ControlExtensions
    {
        public static void Invoke(this Control control, Action action)
        {
            if (control != null)
            {
                if (control.InvokeRequired)
                {
                    control.Invoke(new MethodInvoker(action));
                }
                else
                {
                    action();
                }
            }
        }
    }
}
