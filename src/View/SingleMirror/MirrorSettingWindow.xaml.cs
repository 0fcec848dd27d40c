/*
 * Builds the settings window, binds it to a new MirrorSettingViewModel and shows the running
 * assembly's version.
 */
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
            // Version.ToString gives all four parts, for example 1.2.0.0.
            tbVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
