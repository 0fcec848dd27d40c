/*
 * Backs the feedback window by holding the message, the contact and a list of attachment paths,
 * then sending them through the user data collection service. On construction it renders the main
 * window to a PNG in the temp folder and adds that file as the first attachment. Sending either
 * zips the log folder together with copies of the attachments or, when logs are left out, passes
 * the attachments on their own. The content and contact setters and the uploading flag re-query
 * the send command, which is enabled only while both texts are non-empty and no upload is running.
 */
using CalraRio.Core.Remote;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Resources;
using GarroTra.Utilities;
using GarroTra.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GarroTra.ViewModel
{
    public class FeedbackViewModel: ViewModelBase
    {
        private string _content;
        private bool _uploadLogFile;
        private string _contact;
        private int _contentLength;
        private bool _isUploading;
        private string _errorTip;
        private bool _canUploadPictures;
        private readonly Log _log = new Log(nameof(FeedbackViewModel));

        private BitmapSource _screenShot;
        private bool _showError;

        public string Content
        {
            get => _content;
            set => SetProperty(ref _content, value, t =>
            {
                // Keeps the length in step with the text, and the length setter in turn refreshes
                // the send command.
                ContentLength = t.Length;
            });
        }

        public int ContentLength
        {
            get => _contentLength;
            set => SetProperty(ref _contentLength, value, _ =>
            {
                SendFeedbackCommand.RaiseCanExecuteChanged();
            });
        }

        public ObservableCollection<string> Pictures { get; set; }

        public RelayCommand AddPictureCommand { get; private set; }
        public RelayCommand<string> RemovePictureCommand { get; private set; }
        public RelayCommand<Window> SendFeedbackCommand { get; private set; }

        public bool IsUploading
        {
            get => _isUploading;
            set => SetProperty(ref _isUploading, value);
        }

        public bool UploadLogFile
        {
            get => _uploadLogFile;
            set => SetProperty(ref _uploadLogFile, value, _ =>
            {
                AnalyticsHelper.TrackEvent("Feedback", "ChangeSendLogFile", value.ToString(), "0");
            });
        }

        public string Contact
        {
            get => _contact;
            set => SetProperty(ref _contact, value, _ =>
            {
                SendFeedbackCommand.RaiseCanExecuteChanged();
            });
        }

        public bool ShowError
        {
            get => _showError;
            set => SetProperty(ref _showError, value);
        }

        public string UploadLogSize { get; set; }

        public string ErrorTip
        {
            get => _errorTip;
            set => SetProperty(ref _errorTip, value);
        }

        public bool CanUploadPictures
        {
            get => _canUploadPictures;
            set => SetProperty(ref _canUploadPictures, value);
        }

        /// <summary>
        /// 程序截图
        /// </summary>
        public BitmapSource ScreenShot
        {
            get { return _screenShot; }
            set { SetProperty(ref _screenShot, value); }
        }

        public FeedbackViewModel()
        {
            // Set on the field rather than the property, so the default value sends no analytics
            // event.
            _uploadLogFile = true;
            var logFileSize = FileFolderHelper.CalculateFileSizeStr(ConstantValues.AppDataLog);
            // The label shows the current size of the app data log folder, as computed when the
            // window opens.
            UploadLogSize = $"{ResourceHelper.LoadString("IDS_UPLOAD_LOG")} ({ResourceHelper.LoadString("IDS_SIZE")} {logFileSize})";
            _content = string.Empty;
            _canUploadPictures = true;
            this.Pictures = new ObservableCollection<string>();
            this.Pictures.CollectionChanged += (_, __) =>
            {
                // The flag turns false once a third path is in the list; for example, the
                // screenshot plus two picked files gives a count of 3 and disables adding.
                CanUploadPictures = Pictures.Count <= 2;
            };
            this.ScreenShot = this.CreateScreenShot(Application.Current.MainWindow);
            // The screenshot is written to disk so it can be attached by path, like any picked
            // file.
            var path = SaveAsFile(ScreenShot).ToString();
            Pictures.Add(path);
            this.AddPictureCommand = new RelayCommand(() =>
            {
                var fileName = FileFolderHelper.SelectFile(true);
                // A cancelled or blank selection adds nothing, but the event is still tracked.
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    this.Pictures.Add(fileName);
                }
                AnalyticsHelper.TrackSimpleEvent("Feedback", "AddAttachment");
            });
            this.RemovePictureCommand = new RelayCommand<string>((path) =>
            {
                this.Pictures.Remove(path);
                AnalyticsHelper.TrackSimpleEvent("Feedback", "RemoveAttachment");
            });
            this.SendFeedbackCommand = new RelayCommand<Window>(async (w) =>
            {
                string id= string.Empty;
                try
                {
                    ErrorTip = string.Empty;
                    this.IsUploading = true;
                    // Refreshes the command at once so the button is disabled while the upload is
                    // awaited.
                    this.SendFeedbackCommand.RaiseCanExecuteChanged();
                    var logFolder = LogConfigure.LogFolder;
                    var logfilePath = string.Empty;
                    if (this.UploadLogFile)
                    {
                        // Attachments are copied into the log folder so the archive includes them;
                        // paths whose files no longer exist are skipped.
                        foreach (var item in this.Pictures)
                        {
                            var fileName = Path.GetFileName(item);
                            var dest = Path.Combine(logFolder, fileName);
                            FileInfo tempFile = new FileInfo(item);
                            if (tempFile.Exists) tempFile.CopyTo(dest, true);
                        }
                       
                        logfilePath = Path.Combine(ConstantValues.AppDataTemp, "log.zip");
                        var success = await Task.Run(() =>
                        {
                            return ZipUtil.Compress(logFolder, logfilePath);
                        });
                        // The copies are removed before the result is checked, so the log folder
                        // is cleaned up even when compression fails.
                        foreach (var item in this.Pictures)
                        {
                            var fileName = Path.GetFileName(item);
                            FileInfo tempFile = new FileInfo(Path.Combine(logFolder, fileName));
                            if (tempFile.Exists) tempFile.Delete();
                        }
                        if (!success)
                        {
                            ErrorTip = ResourceHelper.LoadString("IDS_ERROR_COMPRESSING_LOGS");
                            // Returning here still runs the finally block, which clears the
                            // uploading flag and re-enables the command.
                            return;
                        }
                    }
                    var feedback = new UserFeedback(Content, Contact);
                    // When logs are not included, logfilePath stays empty and no archive is built,
                    // so the images are sent as parts of their own.
                    id = await UserDataCollection.Instance.SendUserFeedbackAsync(feedback, logfilePath, this.UploadLogFile ? null : this.Pictures);
                    AnalyticsHelper.TrackEvent("Feedback", "Send", "", id);
                    // The window closes only after a successful send; on failure it stays open and
                    // shows the error tip.
                    w.Close();
                }
                catch (Exception ex)
                {
                    _log.E($"Failed to Upload feedback {ex}");
                    ErrorTip= ResourceHelper.LoadString("IDS_FEEDBACK_FAIL");
                }
                finally
                {
                    IsUploading = false;
                    this.SendFeedbackCommand.RaiseCanExecuteChanged();
                }
            }, (_) => !IsUploading && !string.IsNullOrEmpty(Content) && !string.IsNullOrEmpty(Contact));
        }

        private BitmapSource CreateScreenShot(UIElement root)
        {
            //创建一个与控件同尺寸的DrawingVisual
            DrawingVisual visual = new DrawingVisual();
            // The bitmap is sized to the root's laid-out render size at 96 DPI, with the width and
            // height truncated to whole pixels.
            Rect bounds = new Rect(root.RenderSize);
            using (DrawingContext dc = visual.RenderOpen())
            {
                //使用root创建一个VisualBrush，以把控件的图像绘制到它上面
                dc.DrawRectangle(new VisualBrush(root), null, bounds);
            }
            //渲染Visual
            var result = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Default);
            result.Render(visual);
            return result;
        }

        private FileInfo SaveAsFile(BitmapSource source)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            // The name is built from the product name and the current time to the second, so two
            // saves within the same second reuse one file.
            FileInfo result = new FileInfo(Path.Combine(Path.GetTempPath(), ConstantValues.ProductName+ " " + DateTime.Now.ToString("HH-mm-ss") + ".png"));
            // Create truncates, so a longer file of the same name leaves no trailing bytes.
            using (FileStream stream = result.Create())
            {
                encoder.Save(stream);
            }
            return result;
        }
    }
}
