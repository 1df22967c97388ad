/*
 * Reports which screen edge the Windows taskbar sits on, as "Left", "Right", "Top" or "Bottom".
 * GetTaskBarPos finds the taskbar window by its class name and asks the shell for its bounds with
 * ABM_GETTASKBARPOS. GetEdge then infers the edge from where that rectangle lies and what shape it
 * has.
 */
using System;
using System.Runtime.InteropServices;

namespace MVPControlPanel20
{
    internal class TaskBarLocation
    {
        /// <summary>
        /// The declaration order gives ABE_LEFT through ABE_BOTTOM the values 0 to 3, the same as
        /// the shell's edge constants, so they compare directly with int edge values.
        /// </summary>
        public enum ABEdge
        {
            ABE_LEFT,
            ABE_TOP,
            ABE_RIGHT,
            ABE_BOTTOM
        }

        /// <summary>
        /// This enumeration is yanked right out of the MSDN References
        /// </summary>
        public enum ABMsg
        {
            ABM_NEW = 0x00000000,
            ABM_REMOVE = 0x00000001,
            ABM_QUERYPOS = 0x00000002,
            ABM_SETPOS = 0x00000003,
            ABM_GETSTATE = 0x00000004,
            ABM_GETTASKBARPOS = 0x00000005,
            ABM_ACTIVATE = 0x00000006,
            ABM_GETAUTOHIDEBAR = 0x00000007,
            ABM_SETAUTOHIDEBAR = 0x00000008,
            ABM_WINDOWPOSCHANGED = 0x00000009,
            ABM_SETSTATE = 0x0000000a
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct APPBARDATA
        {
            /// The size, in bytes, of the structure.
            public int cbSize;

            /// Handle to the appbar window.
            public IntPtr hWnd;

            public int uCallbackMessage;

            public int uEdge;

            /// Bounding rectangle. For more information, see RECT.
            public RECT rc;

            /// Reserved; set to zero.
            public bool lParam;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("SHELL32", CallingConvention = CallingConvention.StdCall)]
        public static extern int SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        #region Methods

        public string GetTaskBarPos()
        {
            #region Position retriving

            IntPtr hWnd = FindWindow("Shell_TrayWnd", null);

            APPBARDATA abd = new APPBARDATA();
            // The shell reads cbSize to recognise the structure, so it is set from the marshalled
            // size before the call.
            abd.cbSize = Marshal.SizeOf(abd);

            //"hWnd" Handle to the system taskbar window.
            abd.hWnd = hWnd;

            //"pData" the ABM_GETTASKBARPOS message
            SHAppBarMessage((int)ABMsg.ABM_GETTASKBARPOS, ref abd);

            // The edge is derived from the returned rectangle by GetEdge rather than read from
            // abd.uEdge.
            int uEdge = GetEdge(abd.rc);

            switch (uEdge)
            {
                case (int)ABEdge.ABE_LEFT:
                    return ("Left");

                case (int)ABEdge.ABE_RIGHT:
                    return ("Right");

                case (int)ABEdge.ABE_TOP:
                    return ("Top");

                case (int)ABEdge.ABE_BOTTOM:
                    return ("Bottom");

                default:
                    return ("abd.uEdge not found");
            }

            #endregion Position retriving
        }

        /// <summary>
        /// Tests run in order. A rectangle at (left 0, top 0, right 60, bottom 1080) has top equal
        /// to left and bottom greater than right, so it gives LEFT. (0, 0, 1920, 40) gives TOP. (0,
        /// 1040, 1920, 1080) has top greater than left, so it gives BOTTOM. (1860, 0, 1920, 1080)
        /// fails every test and gives RIGHT, as does any rectangle where top equals left and bottom
        /// equals right.
        /// </summary>
        private int GetEdge(RECT rc)
        {
            int Edge = -1;

            if (rc.top == rc.left && rc.bottom > rc.right)
            {
                Edge = (int)ABEdge.ABE_LEFT;
            }
            else if (rc.top == rc.left && rc.bottom < rc.right)
            {
                Edge = (int)ABEdge.ABE_TOP;
            }
            else if (rc.top > rc.left)
            {
                Edge = (int)ABEdge.ABE_BOTTOM;
            }
            else
            {
                Edge = (int)ABEdge.ABE_RIGHT;
            }

            return Edge;
        }

        #endregion Methods
    }
}
