/*
 * A Popup that sets its native window's z-order through SetWindowPos. Changing Topmost and opening
 * the popup both call ApplyTopmost. ApplyTopmost finds the HwndSource hosting the popup's child
 * and moves that window into or out of the topmost band.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace GarroTra.Utility
{
    /// <summary>
    /// A popup whose window is above all others only while Topmost is set (a plain Popup is always
    /// topmost), so the drawing palette does not cover other programs.
    /// </summary>
    public class PopupEx : Popup
    {
        /// <summary>
        /// SetWindowPos insert-after markers: -1 puts the window in the topmost band, -2 places it
        /// above all non-topmost windows.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        /// <summary>
        /// These flags change only the z-order; position, size and activation stay as they are.
        /// </summary>
        private const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOACTIVATE = 0x0010;

        public static readonly DependencyProperty TopmostProperty =
            DependencyProperty.Register(nameof(Topmost), typeof(bool), typeof(PopupEx),
                new PropertyMetadata(false, (s, e) => ((PopupEx)s).ApplyTopmost()));

        public bool Topmost
        {
            get => (bool)GetValue(TopmostProperty);
            set => SetValue(TopmostProperty, value);
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            // Runs after base.OnOpened, once the popup's window exists; Topmost changes made while
            // closed find no HwndSource and are applied here instead.
            ApplyTopmost();
        }

        private void ApplyTopmost()
        {
            // With no child, or no window hosting it yet, there is nothing to move.
            if (Child == null || !(PresentationSource.FromVisual(Child) is HwndSource source))
            {
                return;
            }
            SetWindowPos(source.Handle, Topmost ? HWND_TOPMOST : HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
        }

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    }
}
