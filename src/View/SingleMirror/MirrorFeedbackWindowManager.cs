/*
 * Opens the feedback window centred on the main window and keeps it in a static field. The field
 * is cleared when the window closes, so the next Show builds a new window.
 */
namespace GarroTra.View.SingleMirror
{
    /// <summary>Keeps at most one feedback window; a second Show brings it forward.</summary>
    public static class MirrorFeedbackWindowManager
    {
        private static MirrorFeedbackWindow _window;

        public static void Show()
        {
            if (_window == null)
            {
                _window = new MirrorFeedbackWindow { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner };
                // Without this reset, a Show after closing would keep reusing the closed window
                // instead of creating one.
                _window.Closed += (s, e) => _window = null;
                _window.Show();
            }
            _window.Activate();
        }
    }
}
