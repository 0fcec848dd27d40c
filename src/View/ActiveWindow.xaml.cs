/*
 * Shows the activation window: it wires the activate button and fills a text box with this
 * client's unique id, taken from the shared configuration.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GarroTra.Core;
using GarroTra.Core.Remote;
using GarroTra.View.Dialogs;

namespace GarroTra.View
{
    /// <summary>
    /// ActiveWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ActiveWindow : CommonWindow
    {
        public ActiveWindow()
        {
            InitializeComponent();
            btnActive.Click += BtnActive_Click;
            // The id is read once from the ConfigManager singleton when the window is built, so it
            // shows whatever client info is loaded at that moment.
            tbActiveID.Text = ConfigManager.Instance.SelfClientInfo.unique_id;
            AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.About);
        }

        void BtnActive_Click(object sender, RoutedEventArgs e)//激活NeroMirror
        {
            string origin = tbSerialNumber.Text;//序列号
            object result = string.IsNullOrEmpty(origin);
        }
    }
}
