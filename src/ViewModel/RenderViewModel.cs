/*
 * Runs the window for one client's screen mirror. Start reads the begin info and this client's
 * saved settings, marks which quality ratings are supported and selected, and picks the window's
 * size and position. When encoding is off, Start also starts a background thread that pulls frame
 * bytes from the client's ScreenMirrorDataProcess, decodes the first frame and publishes it as
 * ImageSource. For iOS sources each frame's rotate/flip metadata is compared with the last one,
 * and the change is posted to execRotate, which adjusts RotateAngle. The isRender flag links
 * StartRenderImage and Stop, and the constructor wires the rotate, artboard, disconnect and pin
 * commands.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Interop;
using System.IO;
using System.Security.Policy;
using System.Windows.Controls;
using System.Drawing;
using System.Threading;
using System.Windows.Threading;
using GarroTra.View;
using GarroTra.Core.Data;
using GarroTra.Core;
using GarroTra.Utility;
using GarroTra.Core.Model;
using System.Linq;
using GarroTra.Resources;
using GarroTra.Utilities;

namespace GarroTra.ViewModel
{
    public class RenderViewModel : MainMirrorViewModel
    {
        Log _log = new Log("RenderViewModel");
        public RenderWindow _win;
        /// <summary>
        /// Replaced by a new stream for every frame that render decodes.
        /// </summary>
        MemoryStream _stream;

        /// <summary>
        /// DefaultWidth is the base width in portrait, the base height in landscape, and three
        /// times it is the base for Mac and PC sources.
        /// </summary>
        const double DefaultWidth = 360;
        const double DefaultHeight = 660;

        double _mirrorHeight;
        double _mirrorWidth;
        double _left;
        double _top;
        ImageSource _imageSource;
        bool _isUseEncode;
        int _rotateAngle;
        /// <summary>
        /// Guards StartRenderImage so a second call while the loop runs starts no extra thread;
        /// Stop clears it and the loop ends when it next checks.
        /// </summary>
        bool isRender = false;
        /// <summary>
        /// Last rotate/flip type read from iOS frame metadata. It starts at none, so the first
        /// rotated frame produces a full delta, for example 90.
        /// </summary>
        RotateFlipType _lastiOSRotateAngle = RotateFlipType.RotateNoneFlipNone;
        bool isOpenArtboardTool = true;
        /// <summary>
        /// Rate from the begin info; Start compares it to each ScreenSizes rate with a tolerance of
        /// 0.01.
        /// </summary>
        double _mirrorSizePercent = 1;
        public ObservableCollection<ScreenSizeViewModel> ScreenSizes { get; private set; }
        string clientId = "";
        Stretch imageStretch = Stretch.Uniform;
        /// <summary>
        /// Set by Start from the begin info; it chooses which custom size pair Start restores and
        /// SetCustomSize writes.
        /// </summary>
        bool _isPortrait = true;
        string mClientId = string.Empty;
        public RenderViewModel()
        {
           
        }
        /// <summary>
        /// IsTopmost starts from the persisted IsMirrorTopMost for this client. Each of the three
        /// ratings (0.8, 0.9, 1) carries clientId, so its command resizes this client.
        /// </summary>
        public RenderViewModel(RenderWindow win, string clientId, bool isUseEncode = false)
        {
            _win = win;
            ClientId = clientId;
            IsUseEncode = isUseEncode;
            addMenus();
            RotateCommand = new RelayCommand<string>(execRotate);
            ArtboardToolCommand = new RelayCommand(execArtboardTool);
            DisconnectCommand = new RelayCommand(execDisconnect);
            PinCommand = new RelayCommand<object>(execPin, canExecPin);
            
            IsTopmost = MultiWindowSettingManager.Instance.GetWindowSettingInfo(clientId).Setting.IsMirrorTopMost;
            ScreenSizes = new ObservableCollection<ScreenSizeViewModel>
            {
                new ScreenSizeViewModel(){Rate=0.8, DisplayName=ResourceHelper.LoadString("IDS_540P"),ClientId=clientId},
                new ScreenSizeViewModel(){Rate=0.9, DisplayName=ResourceHelper.LoadString("IDS_720P"),ClientId=clientId},
                new ScreenSizeViewModel(){Rate=1, DisplayName=ResourceHelper.LoadString("IDS_1080P"),ClientId=clientId},
            };
        }

        /// <summary>
        /// Flips the bound IsTopmost and the persisted IsMirrorTopMost separately. They start equal
        /// because the constructor copies the setting, so flipping both keeps them matched while
        /// nothing else changes one of them.
        /// </summary>
        private void execPin(object parm)
        {
            IsTopmost = !IsTopmost;

            MultiWindowSettingManager.Instance.GetWindowSettingInfo(clientId).Setting.IsMirrorTopMost = !MultiWindowSettingManager.Instance.GetWindowSettingInfo(clientId).Setting.IsMirrorTopMost;
        }

        private bool canExecPin(object parm)
        {
            return true;
        }

        /// <summary>
        /// An unparsable angle leaves iAngle at 0, so RotateAngle is unchanged but a rotation is
        /// still reported and the eraser still runs. Only -90 reports rotate_left; 90, 180, -270 or
        /// 0 all report rotate_right. RotateAngle is not wrapped, so four +90 steps give 360.
        /// </summary>
        private void execRotate(string angle)
        {
            int iAngle;
            int.TryParse(angle, out iAngle);
            RotateAngle += iAngle;
            if (iAngle == -90)
                CalraRio.Core.Remote.UserDataCollection.Instance.SendUserData(CalraRio.Core.Remote.UserDataType.Toolbox, "rotate_left");
            else
                CalraRio.Core.Remote.UserDataCollection.Instance.SendUserData(CalraRio.Core.Remote.UserDataType.Toolbox, "rotate_right");

            // Runs after every rotation, including those that RotateScreen posts for iOS frames.
            _win.artboardToolViewModel.EraserCommand.Execute(null);
        }

        /// <summary>
        /// 用于标记画板工具是否显示中
        /// </summary>
        public bool IsOpenArtboardTool
        {
            get
            {
                return isOpenArtboardTool;
            }
            set
            {
                SetProperty(ref isOpenArtboardTool, value);

                // Only closing is reported; opening the tool sends nothing.
                if (!value)
                    CalraRio.Core.Remote.UserDataCollection.Instance.SendUserData(CalraRio.Core.Remote.UserDataType.Toolbox, "close");
            }
        }

        /// <summary>
        /// Each toggle, open or closed, resets the tool to mouse, the third size and black.
        /// </summary>
        private void execArtboardTool()
        {
            IsOpenArtboardTool = !IsOpenArtboardTool;
            initArtboardTool();
            // Removing first means repeated toggles leave one subscription; removing a handler
            // that was never added does nothing.
            _win.MouseDoubleClick -= _win.RenderWindow_MouseDoubleClick;
            _win.MouseDoubleClick += _win.RenderWindow_MouseDoubleClick;
        }
        public void initArtboardTool()
        {
            _win.artboardToolViewModel.IsMouseChecked = true;
            _win.artboardToolViewModel.IsThreeSizeChecked = true;
            _win.artboardToolViewModel.IsBlackChecked = true;
        }

        private void execDisconnect()
        {
            RenderWindowManager.Close(ClientId, true);
        }

        public double MirrorHeight
        {
            get
            {
                return _mirrorHeight;
            }
            set
            {
                // Notifies only on a real change, so Start assigning the same size twice raises no
                // extra event.
                if (_mirrorHeight != value)
                {
                    _mirrorHeight = value;
                    OnPropertyChanged("MirrorHeight");
                }
            }
        }
        public double MirrorWidth
        {
            get
            {
                return _mirrorWidth;
            }
            set
            {
                if (_mirrorWidth != value)
                {
                    _mirrorWidth = value;
                    OnPropertyChanged("MirrorWidth");
                }
            }
        }
        public double Left
        {
            get
            {
                return _left;
            }
            set
            {
                SetProperty(ref _left, value);
            }
        }
        public double Top
        {
            get
            {
                return _top;
            }
            set
            {
                SetProperty(ref _top, value);
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                SetProperty(ref _imageSource, value);
            }
        }
        public bool IsUseEncode
        {
            get
            {
                return _isUseEncode;
            }
            set
            {
                SetProperty(ref _isUseEncode, value);
            }
        }
        public int RotateAngle
        {
            get
            {
                return _rotateAngle;
            }
            set
            {
                SetProperty(ref _rotateAngle, value);
            }
        }
        public string ClientId
        {
            get
            {
                return clientId;
            }
            set
            {
                SetProperty(ref clientId, value);
            }
        }

        public Stretch ImageStretch
        {
            get
            {
                return imageStretch;
            }
            set
            {
                SetProperty(ref imageStretch, value);

                // Fill moves imgGrid to grid row 0; any other stretch puts it in row 1. The row
                // change goes through Invoke rather than running directly in the setter.
                if (imageStretch == Stretch.Fill)
                    Invoke(() =>
                    {
                        Grid.SetRow(_win.imgGrid, 0);
                    });
                else
                    Invoke(() =>
                    {
                        Grid.SetRow(_win.imgGrid, 1);
                    });
            }
        }

        public RelayCommand<string> RotateCommand { get; set; }
        public RelayCommand ArtboardToolCommand { get; set; }

        public void Start(string clientId, ScreenMirrrorBeginDataInfo dataInfo)
        {
            // IsMirroring must be true before frames arrive, since render drops every frame while
            // it is false.
            IsMirroring = true;
            this.mClientId = clientId;

            _mirrorSizePercent = dataInfo.mirror_size_percent;

            // A missing TargetClient keeps the default type; the loop below then marks every
            // rating unsupported.
            _fromTarget = MultiWindowSettingManager.Instance.GetWindowSettingInfo(ClientId).TargetClient?.type ?? _fromTarget;

            _isPortrait = dataInfo.is_portrait;

            // Worked case with _mirrorSizePercent 0.9: the 0.9 item differs by 0 and is selected,
            // while 0.8 and 1 differ by 0.1 and are deselected. An unsupported item skips the
            // selection step and keeps its previous IsSelected.
            foreach (var item in ScreenSizes)
            {
                if (MultiWindowSettingManager.Instance.GetWindowSettingInfo(ClientId).TargetClient == null)
                {
                    item.IsSupport = false;
                    continue;
                }

                VideoCapabilities videoCapabilities = MultiWindowSettingManager.Instance.GetWindowSettingInfo(ClientId).TargetClient.video_capabilities;

                // A rating is refused only when codec_info is present and the rate falls below
                // min_mirror_size, rises above max_mirror_size, or appears in except_mirror_size. A
                // null except list counts as no exclusions.
                if (dataInfo.codec_info != null &&
                    ((item.Rate < videoCapabilities.min_mirror_size) ||
                    (item.Rate > videoCapabilities.max_mirror_size) ||
                    (videoCapabilities.except_mirror_size?.Any(o => o == item.Rate) ?? false)))
                {
                    item.IsSupport = false;
                    continue;
                }

                item.IsSupport = true;
                if (Math.Abs(item.Rate - _mirrorSizePercent) > 0.01)
                {
                    item.IsSelected = false;
                    continue;
                }
                else
                {
                    item.IsSelected = true;
                }
            }

            WindowConfiguration config = MultiWindowSettingManager.Instance.GetWindowSettingInfo(ClientId).Setting;

            // The casts keep the ratio from integer division. For a 1920x1080 Mac or PC screen:
            // 1080/1920 × 360 × 3 = 607.5, plus the caption height, with the width fixed at 1080.
            // A zero screen_width makes the ratio infinite.
            if (IsMacOrPC())
            {
                MirrorHeight = ((double)dataInfo.screen_height / dataInfo.screen_width) * DefaultWidth * 3 + SystemParameters.WindowCaptionHeight;
                MirrorWidth = 1080;
            }
            else if (IsPortrait())
            {
                // The saved size is used only when restoring is enabled and both stored values are
                // nonzero. Otherwise a portrait 1080x2340 screen gives 2340/1080 × 360 = 780 plus
                // the caption, with width 360.
                if (SettingManager.Instance.Data.IsAutoRestoreCustomSize && config.LastVerticalWindowCustomHeight != 0 && config.LastVerticalWindowCustomWidth != 0)
                {
                    MirrorHeight = config.LastVerticalWindowCustomHeight;
                    MirrorWidth = config.LastVerticalWindowCustomWidth;
                }
                else
                {
                    MirrorHeight = ((double)dataInfo.screen_height / dataInfo.screen_width) * DefaultWidth + SystemParameters.WindowCaptionHeight;
                    MirrorWidth = DefaultWidth;
                }
            }
            else
            {
                if (SettingManager.Instance.Data.IsAutoRestoreCustomSize && config.LastHorizonalWindowCustomHeight != 0 && config.LastHorizonalWindowCustomWidth != 0)
                {
                    MirrorHeight = config.LastHorizonalWindowCustomHeight;
                    MirrorWidth = config.LastHorizonalWindowCustomWidth;
                }
                else
                {
                    // Landscape fixes the height at 360 plus the caption and scales the width. A
                    // 2340x1080 screen gives 2340/1080 × 360 = 780.
                    MirrorHeight = DefaultWidth + SystemParameters.WindowCaptionHeight;
                    MirrorWidth = ((double)dataInfo.screen_width / dataInfo.screen_height) * DefaultWidth;
                }
            }

            // Both saved coordinates must be nonzero. A window saved at Left 0 therefore falls
            // back to the main window's position.
            if (config.LastWindowsLeft != 0 && config.LastWindowsTop!=0)
            {
                Left = config.LastWindowsLeft;
                Top = config.LastWindowsTop;
            }
            else
            {
                Left = Application.Current.MainWindow.Left;
                Top = Application.Current.MainWindow.Top;
            }

            // With IsUseEncode set, no image thread is started, so render does not feed
            // ImageSource.
            if (!IsUseEncode)
            {
                StartRenderImage();
            }
        }

        /// <summary>
        /// Only clears the flag. IsMirroring stays true, so a frame already in render still gets
        /// published.
        /// </summary>
        public void Stop()
        {
            isRender = false;
        }

        /// <summary>
        /// If the process lookup fails, the flag is reset so a later call can try again. The thread
        /// is a background thread and does not keep the application alive.
        /// </summary>
        public void StartRenderImage()
        {
            if (isRender)
            {
                return;
            }

            isRender = true;
            ScreenMirrorDataProcess process = ScreenMirrorDataManager.Instance.GetScreenMirrorDataProcess(ClientId);
            if (process == null)
            {
                _log.E("GetScreenMirrorDataProcess failed");
                isRender = false;
                return;
            }

            Thread thread = new Thread(() =>
            {
                while (isRender)
                {
                    // A null result is skipped and the loop polls again at once.
                    byte[] data = process?.Get();
                    if (data != null)
                    {
                        render(data);
                    }
                };

                _log.I("image thread exit");
            })
            { Name = string.Format("Render Image Thread, ClientId = {0}", ClientId), IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Runs on the render thread. ImageSource is assigned from here, and the decoded frame is
        /// created on this thread and frozen.
        /// </summary>
        void render(byte[] data)
        {
            // The frame bytes are already consumed from the process here, so a frame taken while
            // IsMirroring is false is dropped.
            if (!IsMirroring)
            {
                return;
            }

            try
            {
                // RotateScreen only reads the metadata and posts any rotation; the bytes decoded
                // below are unchanged.
                if (_fromTarget == ClientType.iOS)
                {
                    RotateScreen(data);
                }

                try
                {
                    _stream = new MemoryStream(data);
                    BitmapDecoder dec = BitmapDecoder.Create(_stream, BitmapCreateOptions.None, BitmapCacheOption.None);
                    // Only the first frame of the decoded data is shown.
                    var frame = dec.Frames[0];
                    if (frame != null)
                    {
                        // Frozen, so the UI thread may use the frame this thread decoded.
                        frame.Freeze();
                        ImageSource = frame;
                    }
                }
                catch (Exception ex)
                {
                    _log.E(ex);
                }

                data = null;
                GC.Collect();
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }

        /// <summary>
        /// Decodes with System.Drawing, applies the metadata's rotate/flip, re-encodes as JPEG and
        /// loads that into a BitmapImage. OnLoad makes the image read ms2 fully before the using
        /// block disposes it. Any failure is logged and gives null.
        /// </summary>
        ImageSource RotateImageForiOS(byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms))
                    {
                        PropertyItemExtractor propertyItemExtractor = new PropertyItemExtractor(img);
                        RotateFlipType type = propertyItemExtractor.GetRotateFlipType();

                        if (type != RotateFlipType.RotateNoneFlipNone)
                        {
                            img.RotateFlip(type);
                        }

                        BitmapImage imgFrame = new BitmapImage();
                        using (var ms2 = new MemoryStream())
                        {
                            img.Save(ms2, System.Drawing.Imaging.ImageFormat.Jpeg);
                            ms2.Seek(0, SeekOrigin.Begin);
                            imgFrame.BeginInit();
                            imgFrame.StreamSource = ms2;
                            imgFrame.CacheOption = BitmapCacheOption.OnLoad;
                            imgFrame.EndInit();
                        }

                        return imgFrame;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }

            return null;
        }
        /// <summary>
        /// Same decode and rotate as RotateImageForiOS, but it returns the rotated
        /// System.Drawing.Image itself. That image is outside a using block, so the caller owns it.
        /// </summary>
        System.Drawing.Image RotateImage(byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    System.Drawing.Image img = System.Drawing.Image.FromStream(ms);
                    PropertyItemExtractor propertyItemExtractor = new PropertyItemExtractor(img);
                    RotateFlipType type = propertyItemExtractor.GetRotateFlipType();
                    if (type != RotateFlipType.RotateNoneFlipNone)
                    {
                        img.RotateFlip(type);
                    }
                    BitmapImage imgFrame = new BitmapImage();
                    using (var ms2 = new MemoryStream())
                    {
                        //copy the memory stream status here to make a fresh info with rotated image, make sure the render can display correctly
                        img.Save(ms2, System.Drawing.Imaging.ImageFormat.Jpeg);
                        ms2.Seek(0, SeekOrigin.Begin);
                        imgFrame.BeginInit();
                        imgFrame.StreamSource = ms2;
                        imgFrame.CacheOption = BitmapCacheOption.OnLoad;
                        imgFrame.EndInit();
                    }
                    return img;
                }
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }

            return null;
        }
        /// <summary>
        /// When the metadata type differs from the last one, the delta is posted. For example, 90
        /// to 270 posts 180, 90 to none posts -90 (rotate_left), and 270 to none posts -270, which
        /// execRotate reports as rotate_right.
        /// </summary>
        private void RotateScreen(byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms))
                    {
                        PropertyItemExtractor propertyItemExtractor = new PropertyItemExtractor(img);
                        RotateFlipType type = propertyItemExtractor.GetRotateFlipType();

                        if (type == _lastiOSRotateAngle)
                        {
                            return;
                        }

                        int changedAngle = RotateFlipTypeToInt(type) - RotateFlipTypeToInt(_lastiOSRotateAngle);
                        // Updated on the render thread before the posted call runs, so the next
                        // frame compares against the new type.
                        _lastiOSRotateAngle = type;

                        // BeginInvoke lets the render thread continue without waiting for the
                        // rotation to be applied.
                        BeginInvoke(() =>
                        {
                            execRotate(changedAngle.ToString());
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }

        /// <summary>
        /// Only the three pure rotations map to degrees; none and every flip value give 0. A
        /// flip-only type therefore still counts as a change, with a delta of 0 minus the previous
        /// angle.
        /// </summary>
        private int RotateFlipTypeToInt(RotateFlipType type)
        {
            switch (type)
            {
                case RotateFlipType.Rotate90FlipNone:
                    return 90;
                case RotateFlipType.Rotate180FlipNone:
                    return 180;
                case RotateFlipType.Rotate270FlipNone:
                    return 270;
                default:
                    return 0;
            }
        }

        bool IsPortrait()
        {
            return _isPortrait;
        }

        /// <summary>
        /// Keeps a size the user gave the window in the pair for the orientation it shows, which
        /// Start restores when IsAutoRestoreCustomSize is on.
        /// </summary>
        public void SetCustomSize(double width, double height)
        {
            WindowConfiguration config = MultiWindowSettingManager.Instance.GetWindowSettingInfo(ClientId).Setting;
            if (IsPortrait())
            {
                config.LastVerticalWindowCustomWidth = width;
                config.LastVerticalWindowCustomHeight = height;
            }
            else
            {
                config.LastHorizonalWindowCustomWidth = width;
                config.LastHorizonalWindowCustomHeight = height;
            }
        }

        /// <summary>
        /// Stays Android until Start reads the target client's type. It chooses the Mac/PC sizing
        /// in Start and the iOS rotation step in render.
        /// </summary>
        ClientType _fromTarget = ClientType.Android;
        bool IsMacOrPC()
        {
            return _fromTarget == ClientType.MAC || _fromTarget == ClientType.PC;
        }
    }
}
