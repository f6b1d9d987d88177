/*
 * Synthesizes Windows keyboard shortcuts by sending press and release events through the user32
 * keybd_event call, with one static method per key combination. Every method holds the same static
 * lock, so the key sequences sent by these methods never interleave with one another.
 */
using System;

namespace TaichiStatusManager
{
    public class GSensorKeyboardEventHelper
    {
        static object syncRoot_ = new object();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        public static void Click_windowKey()
        {
            lock (syncRoot_)
            {
                // 0x5B is the left Windows virtual-key code. Flag 0 presses the key and flag 0x2
                // (key-up) releases it, so the pair gives a single tap.
                keybd_event(0x5B, 0x00, 0, UIntPtr.Zero);
                keybd_event(0x5B, 0x00, 0x2, UIntPtr.Zero);
            }
        }

        public static void do_window_plus_o()
        {
            lock (syncRoot_)
            {
                // Windows goes down before the letter, so the letter arrives while the modifier is
                // held.
                keybd_event(0x5B, 0x00, 0, UIntPtr.Zero);
                keybd_event((byte)'O', 0x00, 0, UIntPtr.Zero);
                keybd_event(0x5B, 0x00, 0x2, UIntPtr.Zero);
                keybd_event((byte)'O', 0x00, 0x2, UIntPtr.Zero);
            }
        }

        public static void do_window_plus_p()
        {
            lock (syncRoot_)
            {
                keybd_event(0x5B, 0x00, 0, UIntPtr.Zero);
                keybd_event((byte)'P', 0x00, 0, UIntPtr.Zero);
                keybd_event(0x5B, 0x00, 0x2, UIntPtr.Zero);
                keybd_event((byte)'P', 0x00, 0x2, UIntPtr.Zero);
            }
        }

        public static void do_Ctrl_Alt_Up()
        {
            lock (syncRoot_)
            {
                    // Ctrl and Alt go down first and come up in reverse order, so the Up arrow is
                    // seen while both modifiers are held.
                    keybd_event(0x11, 0x00, 0, UIntPtr.Zero);
                    keybd_event(0x12, 0x00, 0, UIntPtr.Zero);
                    keybd_event(0x26, 0x00, 0, UIntPtr.Zero);
                    keybd_event(0x26, 0x00, 0x2, UIntPtr.Zero);
                    keybd_event(0x12, 0x00, 0x2, UIntPtr.Zero);
                    keybd_event(0x11, 0x00, 0x2, UIntPtr.Zero);
            }
        }
    }
}
