using System.Reflection;
using GarroTra.View.Dialogs;
using GarroTra.ViewModel;

namespace GarroTra.View.SingleMirror
{
    /// <summary>The settings window on MirrorSettingViewModel.</summary>
    public partial class MirrorSettingWindow : CommonWindow
    {
        public MirrorSettingWindow()
        {
            InitializeComponent();
            DataContext = new MirrorSettingViewModel();
            tbVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }

    /// <summary>Keeps at most one settings window; a second Show brings it forward.</summary>
    public static class MirrorSettingDialogManager
    {
        private static MirrorSettingWindow _window;

        public static void Show()
        {
            if (_window == null)
            {
                _window = new MirrorSettingWindow { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner };
                _window.Closed += (s, e) => _window = null;
                _window.Show();
            }
            _window.Activate();
        }
    }
}
