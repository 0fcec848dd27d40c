/*
 * Builds the feedback window and gives each window its own new MirrorFeedbackViewModel as its
 * binding source.
 */
using GarroTra.View.Dialogs;
using GarroTra.ViewModel;

namespace GarroTra.View.SingleMirror
{
    /// <summary>The feedback window on MirrorFeedbackViewModel.</summary>
    public partial class MirrorFeedbackWindow : CommonWindow
    {
        public MirrorFeedbackWindow()
        {
            InitializeComponent();
            DataContext = new MirrorFeedbackViewModel();
        }
    }
}
