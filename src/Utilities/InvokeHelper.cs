/*
 * Runs a delegate on the thread that owns a control: through a blocking Invoke when called from
 * another thread, or directly otherwise.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Utilities
{
    public static class InvokeHelper
    {
        public static void InvokeIfRequired(this ISynchronizeInvoke obj,
                                               MethodInvoker action)
        {
            if (obj.InvokeRequired)
            {
                var args = new object[0];
                obj.Invoke(action, args);
            }
            else
            {
                action();
            }
        }
    }
}
