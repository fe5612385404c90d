/*
 * Stands in for the host framework's user32 wrapper, worked out on the Windows Forms controls.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sage.SBD.ACS.Framework.Common
{
    public class Win32
    {
        private static readonly List<string> ms_RegisteredMessages = new List<string>();

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        // screen bounds of the control that owns the handle
        public static bool GetWindowRect(System.IntPtr hWnd, ref RECT lpRect)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }
            Rectangle r = control.RectangleToScreen(control.ClientRectangle);
            lpRect.Left = r.Left;
            lpRect.Top = r.Top;
            lpRect.Right = r.Right;
            lpRect.Bottom = r.Bottom;
            return true;
        }

        // one message id per name, in the range Windows keeps for registered messages
        public static int RegisterWindowMessage(string lpString)
        {
            lock (ms_RegisteredMessages)
            {
                if (!ms_RegisteredMessages.Contains(lpString))
                {
                    ms_RegisteredMessages.Add(lpString);
                }
                return 0xC000 + ms_RegisteredMessages.IndexOf(lpString);
            }
        }
    }
}
