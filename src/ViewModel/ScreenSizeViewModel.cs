/*
 * Holds one selectable mirror quality rating and a small record pairing a client id with its
 * render window. RenderViewModel.Start sets each rating's IsSupport and IsSelected, and its
 * command asks ScreenMirrorManager to resize that client.
 */
using GarroTra.Core.Data;
using GarroTra.Utility;

namespace GarroTra.ViewModel
{
    public class ScreenSizeViewModel: ViewModelBase
    {
        public string ClientId { get; set; }
        bool _isSelect;
        public bool IsSelected
        {
            get
            {
                return _isSelect;
            }
            set
            {
                SetProperty(ref _isSelect, value);
            }
        }

        /// <summary>
        /// Starts true, so a rating stays offered until Start rules it out.
        /// </summary>
        bool _isSupport = true;
        public bool IsSupport
        {
            get
            {
                return _isSupport;
            }
            set
            {
                SetProperty(ref _isSupport, value);
            }
        }
        public double Rate { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Each read builds a new command. The parameter must be a boxed double, or the cast in
        /// execChangeQuality throws.
        /// </summary>
        public RelayCommand<object> ChangeQualityCommand
        {
            get
            {
                return new RelayCommand<object>(execChangeQuality);
            }
        }

        private void execChangeQuality(object parm)
        {
            ScreenMirrorManager.Instance.Resize((double)parm,ClientId);
        }
    }

    public class RenderWindowInfo
    {
        public RenderWindowInfo(string clientId, View.RenderWindow render)
        {
            ClientId = clientId;
            Window = render;
        }
        public View.RenderWindow Window;
        public string ClientId;
    }
}
