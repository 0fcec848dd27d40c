/*
 * Drives the feedback window. On construction it renders the main window into a bitmap, saves it
 * as a PNG in the temp folder and puts that path first in the attachment list, which the user can
 * grow or shrink. Editing Content or Contact re-evaluates the send command, which needs both to be
 * non-empty and no upload in progress. Sending optionally zips the log folder off the UI thread
 * and uploads the text, attachments, contact and archive through ServerAPI. It then closes the
 * given window, and any failure leaves the window open with a message in ErrorTip.
 */
using GarroTra.Core.Remote;
using GarroTra.Resources;
using GarroTra.Utilities;
using GarroTra.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GarroTra.ViewModel
{
    public class MirrorFeedbackViewModel : ViewModelBase
    {
        private readonly Log _log = new Log("MirrorFeedbackViewModel");

        private string _content;
        public string Content
        {
            get { return _content; }
            set
            {
                // Each change recomputes ContentLength, whose own callback re-queries the send
                // command, so typing enables or disables Send.
                SetProperty(ref _content, value, t =>
                {
                    ContentLength = t.Length;
                });
            }
        }

        private int _contentLength;

        public int ContentLength
        {
            get { return _contentLength; }
            set
            {
                SetProperty(ref _contentLength, value, _ =>
                {
                    SendFeedbackCommand.RaiseCanExecuteChanged();

                });
            }
        }

        private bool _uploadLogFile;
        public bool UploadLogFile
        {
            get { return _uploadLogFile; }
            set
            {
                SetProperty(ref _uploadLogFile, value, _ =>
                {
                    // Records the new value as its text, True or False.
                    AnalyticsHelper.TrackEvent("Feedback", "ChangeSendLogFile", value.ToString(), "0");
                });
            }
        }

        public string UploadLogSize { get; set; }

        private string _contact;
        public string Contact
        {
            get { return _contact; }
            set
            {
                SetProperty(ref _contact, value, _=>
                {
                    SendFeedbackCommand.RaiseCanExecuteChanged();
                });
            }
        }

        private bool _isUploading;

        public bool IsUploading
        {
            get { return _isUploading; }
            set { SetProperty(ref _isUploading, value); }
        }

        private string _errorTip;
        public string ErrorTip
        {
            get { return _errorTip; }
            set { SetProperty(ref _errorTip, value); }
        }

        private bool _canUploadPictures;
        public bool CanUploadPictures
        {
            get { return _canUploadPictures; }
            set { SetProperty(ref _canUploadPictures, value); }
        }

        private BitmapSource _screenShot;
        public BitmapSource ScreenShot
        {
            get { return _screenShot; }
            set { SetProperty(ref _screenShot, value); }
        }

        private bool _showError;
        public bool ShowError
        {
            get { return _showError; }
            set
            {
                SetProperty(ref _showError, value);
            }
        }
        public ObservableCollection<string> Pictures { get; set; }

        public MirrorFeedbackViewModel()
        {
            // Fields are assigned directly so construction fires no change callbacks. In
            // particular, no UploadLogFile analytics event is sent for the default.
            _uploadLogFile = true;
            // set upload log size
            var logSize = FileFolderHelper.CalculateFileSizeStr(ConstantValues.AppDataLog);
            // Builds a label of the form upload-text (size-text size) from two resource strings
            // and the size reported for the AppDataLog path.
            UploadLogSize = string.Format("{0} ({1} {2})", ResourceHelper.LoadString("IDS_UPLOAD_LOG"), ResourceHelper.LoadString("IDS_SIZE"), logSize);

            _content = string.Empty;
            _canUploadPictures = true;

            // create screenshot
            Pictures = new ObservableCollection<string>();
            // The handler is attached before the screenshot is added, so the flag is computed from
            // the first insertion on. The screenshot plus one chosen file gives a count of 2,
            // which is still true, and a third item makes it false. AddPictureCommand does not
            // check this flag itself.
            Pictures.CollectionChanged += (_, __) =>
            {
                CanUploadPictures = Pictures.Count <= 2;
            };
            ScreenShot = CreateScreenShot(Application.Current.MainWindow);
            // FileInfo.ToString returns the path it was built from, which here is the full temp
            // path.
            var screenshotPath = SaveAsFile(ScreenShot).ToString();

            Pictures.Add(screenshotPath);

            AddPictureCommand = new RelayCommand(() =>
            {
                var path = FileFolderHelper.SelectFile(true);

                // A cancelled or blank selection adds nothing, but the analytics event is still
                // sent.
                if (!string.IsNullOrWhiteSpace(path))
                {
                    Pictures.Add(path);
                }

                AnalyticsHelper.TrackSimpleEvent("Feedback", "AddAttachment");
            });
            RemovePictureCommand = new RelayCommand<string>(path =>
            {
                Pictures.Remove(path);

                AnalyticsHelper.TrackSimpleEvent("Feedback", "RemoveAttachment");
            });
            // The command is async, so the try block handles every failure. Both a compression
            // failure and a thrown exception set ErrorTip and return, and finally always clears
            // IsUploading and re-queries CanExecute so Send is enabled again.
            SendFeedbackCommand = new RelayCommand<Window>(async (w) =>
            {
                try
                {
                    ErrorTip = string.Empty;
                    // Setting IsUploading and re-querying right away disables Send for the whole
                    // upload, which blocks a second click.
                    IsUploading = true;
                    SendFeedbackCommand.RaiseCanExecuteChanged();

                    var caseId = string.Empty;
                    var logFolder = LogConfigure.LogFolder;
                    var logfilePath = string.Empty;

                    if (UploadLogFile)
                    {
                        logfilePath = Path.Combine(ConstantValues.AppDataTemp, "log.zip");
                        // Compression runs through Task.Run, off the UI thread, and a false result
                        // stops before any upload.
                        if (!await Task.Run(() =>
                        {
                            return ZipUtil.Compress(logFolder, logfilePath);
                        }))
                        {
                            ErrorTip = ResourceHelper.LoadString("IDS_ERROR_COMPRESSING_LOGS");
                            return;
                        }
                    }

                    // When logs are not requested, logfilePath stays an empty string. The returned
                    // caseId is used only as the analytics value.
                    caseId = await ServerAPI.Instance.SendUserFeedbackAsync(Content, Pictures, Contact, logfilePath);
                    AnalyticsHelper.TrackEvent("Feedback", "Send", "", caseId);
                    w.Close();
                }
                catch (Exception ex)
                {
                    _log.E($@"Failed to Upload feedback {ex}");
                    ErrorTip = ResourceHelper.LoadString("IDS_FEEDBACK_FAIL");
                    return;
                }
                finally
                {
                    IsUploading = false;
                    SendFeedbackCommand.RaiseCanExecuteChanged();
                }

            }, _ => !IsUploading && !string.IsNullOrEmpty(Content) && !string.IsNullOrEmpty(Contact));
        }

        #region [ shot screen ]
        /// <summary>
        /// Paints the element through a VisualBrush into a visual the size of its RenderSize, then
        /// renders that at 96 DPI, one pixel per device-independent unit. For example, an 800.6 by
        /// 600 window yields an 800 by 600 bitmap. A zero-sized element gives zero pixel
        /// dimensions, which RenderTargetBitmap rejects.
        /// </summary>
        private BitmapSource CreateScreenShot(UIElement root)
        {
            var drawing = new DrawingVisual();
            var rect = new Rect(root.RenderSize);
            using (var drawingContext = drawing.RenderOpen())
            {
                drawingContext.DrawRectangle(new VisualBrush(root), null, rect);
            }
            var bitmap = new RenderTargetBitmap(
                (int)rect.Width,
                (int)rect.Height,
                96,
                96,
                System.Windows.Media.PixelFormats.Default);
            bitmap.Render(drawing);
            return bitmap;
        }

        private FileInfo SaveAsFile(BitmapSource source)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));

            // The name is the product name plus the time as HH-mm-ss, so two screenshots taken
            // within the same second write to one file.
            var fileInfo = new FileInfo(Path.Combine(Path.GetTempPath(), ConstantValues.ProductName + " " + DateTime.Now.ToString("HH-mm-ss") + ".png"));

            // Create truncates, so a shorter PNG over an older same-named file leaves no trailing
            // bytes.
            using (var stream = fileInfo.Create())
            {
                encoder.Save(stream);
            }
            return fileInfo;
        }

        #endregion


        #region Commands

        /// <summary>
        /// All three commands are created once in the constructor, and their private setters keep
        /// them fixed afterwards.
        /// </summary>
        public RelayCommand AddPictureCommand { get; private set; }
        public RelayCommand<string> RemovePictureCommand { get; private set; }
        public RelayCommand<Window> SendFeedbackCommand { get; private set; }
        #endregion
    }
}
