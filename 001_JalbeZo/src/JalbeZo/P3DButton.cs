using System;
using System.Diagnostics;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.Threading.Tasks;

#pragma warning disable CA1416

namespace JalbeZo
{
    /// <summary>
    /// This button class acts as a wrapper to our commands to ensure
    /// we're invoking our commands within a valid AutoCAD command context.
    /// </summary>
    public class P3DButton : System.Windows.Controls.Button
    {
        /// <summary>
        /// True when the host process file name (without its folder) does not start with "AC",
        /// compared case-insensitively through ToUpper.
        /// </summary>
        internal static readonly bool IsDesigning =
            !System.IO.Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName).ToUpper().StartsWith("AC");

        protected override void OnClick()
        {
            // Every click handler goes through Invoke so it runs in a command context.
            Invoke(base.OnClick);
            return;
        }

        static void Invoke(Action action)
        {
            var dm = Application.DocumentManager;
            // If we're in the document context, run the action directly
            // otherwise, invoke it
            if (dm.IsApplicationContext)
            {
                // From application context the handler is queued into command context
                // asynchronously, so OnClick returns before the handler runs.
                dm.ExecuteInCommandContextAsync(
                    (object obj) =>
                    {
                        action();
                        return Task.CompletedTask;
                    },
                null);
            }
            else
            {
                action();
            }
        }
    }
}
