using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace _3D_Picture_Viewer
{
    static class VistaSecurity
    {
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Button message that shows or hides the UAC shield
        /// </summary>
        private const uint BCM_SETSHIELD = 0x160C;

        /// <summary>
        /// Determines if the current user holds the administrators role
        /// </summary>
        public static bool IsAdmin()
        {
            WindowsPrincipal vPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return vPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Shows the UAC shield on a button
        /// </summary>
        /// <param name="button">Button to add the shield to</param>
        public static void AddShieldToButton(System.Windows.Forms.Button button)
        {
            // only a system drawn button shows the shield
            button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            SendMessage(button.Handle, BCM_SETSHIELD, IntPtr.Zero, new IntPtr(1));
        }

        /// <summary>
        /// Starts this program again with admin rights and ends this instance
        /// </summary>
        /// <param name="args">Arguments for the elevated instance</param>
        public static void RestartElevated(string args)
        {
            ProcessStartInfo vStartInfo = new ProcessStartInfo(typeof(VistaSecurity).Assembly.Location, args);
            vStartInfo.UseShellExecute = true;
            vStartInfo.Verb = "runas";

            try
            {
                Process.Start(vStartInfo);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // the user refused the elevation, keep running
                return;
            }

            // end this instance, so the elevated one is not handed to it
            Environment.Exit(0);
        }
    }
}
