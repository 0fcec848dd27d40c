/*
 * Notification window that fades in, waits, fades out and closes itself. ShowTips builds it on the
 * application dispatcher with an owner (the main window unless one is given), a message and a
 * duration. On load, the text is shown and a fade-in starts. When the fade-in finishes, a
 * background thread sleeps for Duration and then hands the fade-out to the dispatcher. The
 * fade-out's completion closes the window. Exceptions along the way are swallowed.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using GarroTra.Core.Remote;
using Application = System.Windows.Application;

namespace GarroTra.View.Dialogs
{
    /// <summary>
    ///     Toast.xaml 的交互逻辑
    /// </summary>
    public partial class Toast
    {
        #region toast

        private ToastDuration _internalDurationToast;

        private Thread _waitThread;

        public enum ToastDuration
        {
            /// <summary>
            ///     小：1 sec
            /// </summary>
            Short,

            /// <summary>
            ///     中：3 sec
            /// </summary>
            Medium,

            /// <summary>
            ///     大：5 sec
            /// </summary>
            Long
        }

        public string Message { get; set; }

        public ToastDuration DurationToast
        {
            get => _internalDurationToast;
            set
            {
                Duration = ToastDurationToTimeSpan(value);
                _internalDurationToast = value;
            }
        }

        /// <summary>
        /// The default of 2 seconds matches no enum member and stays in effect until DurationToast
        /// is set; for example, setting Medium replaces it with 3 seconds.
        /// </summary>
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2);

        public TimeSpan DurationAnimation { get; set; } = TimeSpan.FromMilliseconds(300);

        public Toast()
        {
            InitializeComponent();
            AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.Toast);
            Loaded += Toast_Loaded;
        }

        private void Toast_Loaded(object sender, RoutedEventArgs e)
        {
            // Message is read when the window loads, so changing it later does not update the
            // text.
            init(Message);
        }

        public void init(string message)
        {
            ToastContent.Text = message;

            try
            {
                // Any wait thread left from an earlier init is aborted before the cycle restarts;
                // an exception from the abort is ignored.
                _waitThread?.Abort();
            }
            catch (Exception)
            {
                // ignored
            }

            // The wait begins only after the fade-in, so the toast lives for about
            // DurationAnimation + Duration + DurationAnimation; with Long that is 0.3 + 5 + 0.3 =
            // 5.6 seconds.
            var fadeIn = new DoubleAnimation(0, 1, DurationAnimation);
            fadeIn.Completed += (a, c) => { DelayedClose(); };
            BeginAnimation(OpacityProperty, fadeIn);
        }

        public void HideWindow()
        {
            // Fading from the current Opacity rather than from 1 avoids a jump if HideWindow is
            // called part way through the fade-in.
            var fadeOut = new DoubleAnimation(Opacity, 0, DurationAnimation);
            fadeOut.Completed += Anim_Completed;
            BeginAnimation(OpacityProperty, fadeOut);
        }

        private void Anim_Completed(object sender, EventArgs e)
        {
            Close();
        }

        private void DelayedClose()
        {
            _waitThread = new Thread(() =>
            {
                try
                {
                    // Sleeping here keeps the UI thread free; HideWindow touches the window, so it
                    // is sent back through the dispatcher.
                    Thread.Sleep(Duration);
                    invoke(() => { HideWindow(); });
                }
                catch (Exception)
                {
                    // ignored
                }
            });
            // As a background thread, it does not keep the process alive if the application exits
            // while a toast is waiting.
            _waitThread.IsBackground = true;
            _waitThread.Start();
        }

        private void invoke(Action a) => Dispatcher.Invoke(a);

        private static void invokeAction(Action a)
        {
            Application.Current.Dispatcher.BeginInvoke(a);
        }

        private TimeSpan ToastDurationToTimeSpan(ToastDuration tduration)
        {
            // A value outside the three members falls through the switch and keeps the current
            // Duration.
            var duration = Duration;
            switch (tduration)
            {
                case ToastDuration.Short:
                    duration = TimeSpan.FromSeconds(1);
                    break;
                case ToastDuration.Medium:
                    duration = TimeSpan.FromSeconds(3);
                    break;
                case ToastDuration.Long:
                    duration = TimeSpan.FromSeconds(5);
                    break;
            }

            return duration;
        }

        /// <summary>
        ///     Brings a Toast to the screen
        /// </summary>
        public static void ShowTips(string message, bool showTopMost)
        {
            ShowTips(message, ToastDuration.Long, showTopMost);
        }

        /// <summary>
        ///     Brings a Toast to the screen
        /// </summary>
        public static void ShowTips(string message, Window owner)
        {
            ShowTips(message, ToastDuration.Long, owner: owner);
        }

        /// <summary>
        ///     Brings a Toast to the screen
        /// </summary>
        public static void ShowTips(string message, ToastDuration toastDuration = ToastDuration.Long,
            bool showTopMost = false, Window owner = null)
        {
            try
            {
                // BeginInvoke queues the work, so ShowTips can be called from any thread and
                // returns before the toast exists.
                invokeAction(() =>
                {
                    try
                    {
                        var toast = new Toast();
                        toast.Owner = owner == null ? Application.Current.MainWindow : owner;
                        toast.Message = message;
                        toast.DurationToast = toastDuration;
                        toast.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        if (showTopMost) toast.Topmost = true;
                        toast.Show();
                        toast.Activate();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                });
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #endregion
    }
}
