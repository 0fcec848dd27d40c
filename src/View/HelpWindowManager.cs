/*
 * Keeps at most one help window open. The first Show creates it beside the main window; later
 * calls reload the existing window at the new index and bring it forward. Its Closed handler
 * clears the static reference so the next Show builds a fresh window.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using GarroTra.View.Dialogs;

namespace GarroTra.View
{
    public static class HelpWindowManager
    {
        private static HelpWindow _win;

        public static void Show(int index = 0)
        {
            // Failures while creating, placing or reloading the window are swallowed.
            try
            {
                if (_win == null)
                {
                    _win = new HelpWindow(index);
                    _win.Owner = Application.Current.MainWindow;
                    _win.WindowStartupLocation = WindowStartupLocation.Manual;
                    // Places the window 5 units right of the main window. If that passes the work
                    // area's width it is pulled back to end at the edge: with a 1920 work area and
                    // a width of 600, a Left of 1500 becomes 1320.
                    _win.Left = Application.Current.MainWindow.Left + Application.Current.MainWindow.Width + 5;
                    if (_win.Left + _win.Width > SystemParameters.WorkArea.Width)
                    {
                        _win.Left = SystemParameters.WorkArea.Width - _win.Width;
                    }
                    _win.Top = Application.Current.MainWindow.Top;
                    _win.Closed += _win_Closed;
                    _win.Show();
                }
                else
                {
                    _win.ReLoad(index);
                    _win.Activate();
                }
            }
            catch
            {
            }
        }

        static void _win_Closed(object sender, EventArgs e)
        {
            // Clearing the reference is what lets Show create a new window after this one closes.
            _win = null;
        }
    }
}
