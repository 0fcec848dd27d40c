/*
 * Opens the settings window centred on the main window and keeps it in a static field. The field
 * is cleared on close, so a later Show creates a fresh window.
 */
namespace GarroTra.View.SingleMirror
{
    /// <summary>Keeps at most one settings window; a second Show brings it forward.</summary>
    public static class MirrorSettingDialogManager
    {
        private static MirrorSettingWindow _window;

        public static void Show()
        {
            if (_window == null)
            {
                _window = new MirrorSettingWindow { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner };
                // Clearing on Closed stops Show from reusing a closed window.
                _window.Closed += (s, e) => _window = null;
                _window.Show();
            }
            _window.Activate();
        }
    }
}
