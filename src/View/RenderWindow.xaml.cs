/*
 * Shows one client's mirrored screen through a RenderViewModel and lays a drawing canvas over it,
 * whose tools live in an ArtboardToolViewModel built from that view model. The constructor wires
 * the window events and both view models, and Start later begins the mirror with the stored client
 * id. A native message hook marks border drags, so SizeChanged saves a size the user picks once
 * per drag, and window state changes swap the stretch buttons and the toolbar popup's behaviour.
 * Closing stops the mirror, removes the window from RenderWindowManager and, once the shared Index
 * reaches zero, restores sleep and sends the main window back to setup.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using GarroTra.Core;
using GarroTra.Core.Data;
using GarroTra.Core.Remote;
using GarroTra.CustomControl;
using GarroTra.Resources;
using GarroTra.Utilities;
using GarroTra.View.Dialog;
using GarroTra.ViewModel;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using System.Windows.Ink;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Linq;
using GarroTra.Utility;

namespace GarroTra.View
{
	/// <summary>
	/// Interaction logic for RenderWindow.xaml
	/// </summary>
	public partial class RenderWindow : Window
	{
		private bool _isUseEncode;
		/// <summary>
		/// Client id given to the constructor and passed again to the view model by Start.
		/// </summary>
		private string mClientId = "";
		private Log _log = new Log("RenderWindow");

		public readonly Size DefaultWindowSize = new Size(360, 755);
		public readonly Size DefaultImageSize = new Size(360, 640);

		public const double TitleHeight = 36;

		public ArtboardToolViewModel artboardToolViewModel;

		public RenderWindow(string clientId, bool isUseEncode = false)
		{
			InitializeComponent();
			mClientId = clientId;

			this._isUseEncode = isUseEncode;

			this.Loaded += RenderWindow_Loaded;
			this.Unloaded += RenderWindow_Unloaded;
			this.SizeChanged += RenderWindow_SizeChanged;
			this.MouseDoubleClick += RenderWindow_MouseDoubleClick;
			this.KeyDown += RenderWindow_KeyDown;
			this.StateChanged += RenderWindow_StateChanged;
			this.Closed += RenderWindow_Closed;

			// The render view model must exist before the artboard tool view model, which takes it
			// and reuses its RotateCommand.
			_renderViewModel = new RenderViewModel(this, clientId, isUseEncode);
			this.DataContext = this._renderViewModel;

			artboardToolViewModel = new ArtboardToolViewModel(_renderViewModel, ArtTool);
			artboardToolViewModel.RotateCommand = _renderViewModel.RotateCommand;
			this.ArtTool.DataContext = artboardToolViewModel;
			_renderViewModel.initArtboardTool();
			// Adds a window number to the title text: with RenderWindowManager.Index at 3 it
			// appends "-3"; at 1 or below it appends nothing.
			tbIndex.Text += (RenderWindowManager.Index > 1 ? ("-"+ RenderWindowManager.Index): "");
		}


		/// <summary>
		/// Flipping IsOpenArtboardTool twice leaves its value unchanged but sets it two times, so
		/// whatever reacts to it runs again. The handler unsubscribes itself on the first resize
		/// after the window stops being maximized.
		/// </summary>
		private void RenderWindow_SizeChangedWhileMaximized(object sender, SizeChangedEventArgs e)
		{
			_renderViewModel.IsOpenArtboardTool = !_renderViewModel.IsOpenArtboardTool;
			_renderViewModel.IsOpenArtboardTool = !_renderViewModel.IsOpenArtboardTool;

			if (this.WindowState != WindowState.Maximized)
			{
				this.SizeChanged -= RenderWindow_SizeChangedWhileMaximized;
			}
		}

		private void RenderWindow_StateChanged(object sender, EventArgs e)
		{
			// Every state change, minimize included, switches the artboard to the eraser tool
			// first.
			artboardToolViewModel.EraserCommand.Execute(null);

			ArtTool.Visibility = WindowState == WindowState.Minimized ? Visibility.Collapsed : Visibility.Visible;
			ArtToolPop.Topmost = WindowState == WindowState.Maximized;
			if (WindowState == WindowState.Maximized)
			{
				fill.Visibility = Visibility.Visible;
				// Popup placement is refreshed on each resize while maximized, through
				// RenderWindow_SizeChangedWhileMaximized.
				this.SizeChanged += RenderWindow_SizeChangedWhileMaximized;
			}
			else
			{
				// Leaving maximized always returns to Uniform stretch and hides both the fill and
				// adaptive buttons, so they can only be used while maximized.
				this._renderViewModel.ImageStretch = Stretch.Uniform;
				fill.Visibility = Visibility.Collapsed;
				adaptive.Visibility = Visibility.Collapsed;
			}
		}

		private void RenderWindow_Closed(object sender, EventArgs e)
		{
			// Stop runs here as well as in close_Click, so a window closed without the close
			// button still stops its view model.
			this._renderViewModel.Stop();

			try
			{
				lock (RenderWindowManager.RenderWindowList)
				{
					// The list is shared by all render windows, so it is changed only under its
					// own lock. Every entry with this client id is removed.
					RenderWindowManager.RenderWindowList.RemoveAll(o => o.ClientId == this._renderViewModel.ClientId);
				}

				// A failed stop is logged, and the window count below still goes down.
				try
				{
					ScreenMirrorManager.Instance.Stop(this._renderViewModel.ClientId, IsCloseByClick);
				}
				catch (Exception ex)
				{
					_log.E(ex);
				}

				// Index counts the open render windows; zero means this was the last one.
				RenderWindowManager.Index--;
				if (RenderWindowManager.Index == 0)
				{
					// Undoes the PreventSleep call made in RenderWindow_Loaded.
					SystemSleepManagement.RestoreSleep();

					foreach (var item in App.Current.Windows)
					{
						if (item.GetType() == typeof(MainWindow))
						{
							var model = (item as MainWindow).DataContext as MainMirrorViewModel;
							if (model == null)
							{
								// If the main window has no MainMirrorViewModel, nothing more is
								// done.
								break;
							}

							model.GoBackSetupCommand.Execute(e);
							model.DisconnectCommand.Execute(e);
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any other failure is only logged, so closing never throws from this handler.
				_log.E(ex);
			}
		}

		private void RenderWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The mirror popup is closed on every resize, whether from a drag or a state change.
			this.pop.IsOpen = false;

			// A size the user drags the border to is kept for the orientation shown, not the sizes
			// Start sets or the restore from full screen.
			if (_isSizeMoving && WindowState == WindowState.Normal)
			{
				_renderViewModel.SetCustomSize(e.NewSize.Width, e.NewSize.Height);
				_isSizedByUser = true;
			}
		}

		/// <summary>
		/// Win32 messages sent when the user starts and ends moving or sizing the window by its
		/// frame.
		/// </summary>
		private const int WM_ENTERSIZEMOVE = 0x0231;
		private const int WM_EXITSIZEMOVE = 0x0232;
		/// <summary>
		/// True between WM_ENTERSIZEMOVE and the queued reset after WM_EXITSIZEMOVE.
		/// </summary>
		private bool _isSizeMoving;
		/// <summary>
		/// Set when a drag actually changed the size, so a pure move does not save settings.
		/// </summary>
		private bool _isSizedByUser;

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// The hook can only be added here or later, because the window handle is created at
			// source initialization.
			HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(SizeMoveHook);
		}

		private IntPtr SizeMoveHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == WM_ENTERSIZEMOVE)
			{
				_isSizeMoving = true;
			}
			else if (msg == WM_EXITSIZEMOVE)
			{
				// Background priority runs after the layout of the last size, so its SizeChanged
				// still counts as the user's; the size is saved once per drag.
				Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
				{
					_isSizeMoving = false;
					if (_isSizedByUser)
					{
						_isSizedByUser = false;
						SettingManager.Instance.Save();
					}
				}));
			}
			// Returning zero with handled left false lets WPF process every message as usual.
			return IntPtr.Zero;
		}

		public void Start(Core.Model.ScreenMirrrorBeginDataInfo dataInfo)
		{
			this._renderViewModel.Start(mClientId, dataInfo);
		}

		public void ShowMessage(string message)
		{
			gridMessage.Visibility = Visibility.Visible;
			txtMessage.Text = message;
		}

		public void HideMessage()
		{
			gridMessage.Visibility = Visibility.Collapsed;
		}

		private void RenderWindow_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		private void RenderWindow_Loaded(object sender, RoutedEventArgs e)
		{
			foreach (var item in App.Current.Windows)
			{
				if (item.GetType() == typeof(MainWindow))
				{
					Left = (item as MainWindow).Left;
					Top = (item as MainWindow).Top;
					break;
				}
			}

			SystemSleepManagement.PreventSleep(true);

			// The watermark is hidden only when IsTargetClientPaid is exactly true; false or null
			// shows it.
			if (MultiWindowSettingManager.Instance.GetWindowSettingInfo(this._renderViewModel.ClientId).IsTargetClientPaid == true)
			{
				this.beginInvoke(() =>
				{
					spWatermark.Visibility = Visibility.Collapsed;
				});
			}
			else
			{
				this.beginInvoke(() =>
				{
					spWatermark.Visibility = Visibility.Visible;
				});
			}
		}

		private void ShowAD()
		{
			// Sleeps the calling thread, so this must not run on the UI thread; all UI changes go
			// through beginInvoke.
			Thread.Sleep(TimeSpan.FromSeconds(60));

			int seconds = 15;
			this.beginInvoke(() =>
			{
				borderAD.Visibility = Visibility.Visible;
			});

			// The pre-decrement runs the loop 14 times, with seconds going from 14 down to 1, one
			// second apart.
			while (--seconds > 0)
			{
				Thread.Sleep(TimeSpan.FromSeconds(1));
				this.beginInvoke(() =>
				{
					tbCounter.Text = ResourceHelper.LoadString("IDS_AD_CLOSE_TIPS").Replace("[time]", seconds.ToString());
				});
			}

			this.beginInvoke(() =>
			{
				// The user may already have hidden the ad through the logo or close handlers.
				if (borderAD.Visibility != Visibility.Collapsed)
				{
					borderAD.Visibility = Visibility.Collapsed;
				}
			});
		}

		/// <summary>
		/// Invoke waits for the dispatcher to run the action; beginInvoke below only queues it and
		/// returns.
		/// </summary>
		private void invoke(Action a)
		{
			this.Dispatcher.Invoke(a);
		}

		private void beginInvoke(Action a)
		{
			this.Dispatcher.BeginInvoke(a);
		}

		#region Key, mouse event

		private void window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
			{
				// DragMove returns only after the button is released, so Left and Top read next
				// hold the final position, kept in this client's settings.
				this.DragMove();
				Core.MultiWindowSettingManager.Instance.GetWindowSettingInfo(this._renderViewModel.ClientId).Setting.LastWindowsLeft = Left;
				Core.MultiWindowSettingManager.Instance.GetWindowSettingInfo(this._renderViewModel.ClientId).Setting.LastWindowsTop = Top;
			}
		}

		private void Adlogo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			borderAD.Visibility = Visibility.Collapsed;
		}

		private void BClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			borderAD.Visibility = Visibility.Collapsed;
		}
		private void ArtToolPop_MouseEnter(object sender, MouseEventArgs e)
		{
			// While the pointer is over the toolbar popup, double-clicks do not toggle the window
			// state.
			this.MouseDoubleClick -=  RenderWindow_MouseDoubleClick;
		}

		private void ArtToolPop_MouseLeave(object sender, MouseEventArgs e)
		{
			if (artboardToolViewModel.currentTool == ToolType.Mouse)
			{
				// Removing before adding keeps at most one subscription. Double-click is restored
				// only when the mouse tool is active.
				this.MouseDoubleClick -= RenderWindow_MouseDoubleClick;
				this.MouseDoubleClick += RenderWindow_MouseDoubleClick;
			}
		}

		private void Fill_Click(object sender, RoutedEventArgs e)
		{
			this._renderViewModel.ImageStretch = Stretch.Fill;
			fill.Visibility = Visibility.Collapsed;
			adaptive.Visibility = Visibility.Visible;
		}

		private void Adaptive_Click(object sender, RoutedEventArgs e)
		{
			this._renderViewModel.ImageStretch = Stretch.Uniform;
			fill.Visibility = Visibility.Visible;
			adaptive.Visibility = Visibility.Collapsed;
		}

		private void close_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			AnalyticsHelper.TrackSimpleEvent("MainWindow", "CloseWindow");

			var dlg = new CloseDialog(ResourceHelper.LoadString("IDS_CLOSE_WINDOW_TIPS"));
			dlg.Owner = this;
			dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			if (dlg.ShowDialog() == true)
			{
				this._renderViewModel.Stop();
				IsCloseByClick = true;
				this.Close();
			}
		}

		private void Minimize_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			AnalyticsHelper.TrackSimpleEvent("MainWindow", "MinWindow");
			WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// Normal goes to maximized; maximized and minimized both go back to normal.
		/// </summary>
		public void RenderWindow_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			AnalyticsHelper.TrackSimpleEvent("MainWindow", "DoubleClick");
			if (WindowState == WindowState.Normal)
			{
				WindowState = WindowState.Maximized;
			}
			else
			{
				WindowState = WindowState.Normal;
			}
		}

		private void Fullscreen_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			AnalyticsHelper.TrackSimpleEvent("MainWindow", "MaxWindow");
			WindowState = WindowState.Maximized;
		}

		private void ExitFullScreen_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			AnalyticsHelper.TrackSimpleEvent("MainWindow", "ExitFullScreen");
			WindowState = WindowState.Normal;
		}



		private void MirrorPopup_Click(object sender, RoutedEventArgs e)
		{
			pop.IsOpen = false;
		}

		private void RenderWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Escape)
			{
				AnalyticsHelper.TrackSimpleEvent("MainWindow", "EscFullScreen");

				// The handler ignores its arguments, so passing null is fine.
				ExitFullScreen_Click(null, null);
			}
		}
		#endregion

		/// <summary>
		/// Set by close_Click before Close so RenderWindow_Closed can pass it to
		/// ScreenMirrorManager.Stop.
		/// </summary>
		public bool IsCloseByClick = false;

		private RenderViewModel _renderViewModel;

		#region 画板

		private void mainCanvas_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			//开始点为鼠标按下位置
			artboardToolViewModel.startPoint = e.GetPosition(mainCanvas);
			if (e.ButtonState == MouseButtonState.Pressed)
			{
				// A fresh placeholder line per press, so the next shape does not reuse the last
				// one; clearing arrowheads stops a later arrow drag from removing the previous
				// arrow's strokes.
				artboardToolViewModel.currentShape = new Line();
				artboardToolViewModel.arrowheads = null;
			}

		}

		/// <summary>
		/// Left button state seen on the previous move, used to spot the press-to-release change.
		/// </summary>
		private MouseButtonState previousMouseEvent;
		private void mainCanvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (artboardToolViewModel.currentTool == ToolType.Text)
			{
				// Removing before adding keeps at most one MainCanvas_TextBox subscription while
				// moves repeat.
				this.MouseDown -= artboardToolViewModel.MainCanvas_TextBox;
                this.MouseDown += artboardToolViewModel.MainCanvas_TextBox;
			}

            if (artboardToolViewModel.currentTool == ToolType.Mouse)
            {
				// With the mouse tool, every disabled text box on the artboard becomes editable
				// again.
				artboardToolViewModel.artboardTexts.FindAll(c => !c.artboardTextBox.IsEnabled).ForEach(c => c.artboardTextBox.IsEnabled = true);
			}

            if (artboardToolViewModel.currentTool == ToolType.Brush)
			{
				// Only the brush uses ink mode; every other tool turns ink input off so the canvas
				// does not collect strokes of its own.
				mainCanvas.EditingMode = InkCanvasEditingMode.Ink;
				artboardToolViewModel.DrawBrush(e);
			}
            else
            {
				mainCanvas.EditingMode = InkCanvasEditingMode.None;
			}

			if (e.LeftButton == MouseButtonState.Pressed)
			{
				//非自由曲线对象，会生成多个Shape
				if (artboardToolViewModel.currentTool == ToolType.Line || artboardToolViewModel.currentTool == ToolType.Rect || artboardToolViewModel.currentTool == ToolType.Ellipse || artboardToolViewModel.currentTool == ToolType.Text)
				{
					// Line, rectangle, ellipse and text previews are removed on each move so the
					// Draw call below leaves only the latest shape from the start point.
					mainCanvas.Children.Remove(artboardToolViewModel.currentShape);
				}

				switch (artboardToolViewModel.currentTool)
				{
					case ToolType.Eraser:
						break;

					case ToolType.Text:
						break;

					case ToolType.Line:
						artboardToolViewModel.DrawLine(e);
						break;

					case ToolType.Rect:
						artboardToolViewModel.DrawRect(e);
						break;

					case ToolType.Ellipse:
						artboardToolViewModel.DrawEllipse(e);
						break;

					case ToolType.Arrow:
						// The arrow's previous head strokes are removed so only one head follows
						// the pointer.
						mainCanvas.Strokes.Remove(artboardToolViewModel.arrowheads);
						artboardToolViewModel.DrawArrowhead(e);
						break;

					default:
						break;
				}
			}
			else if (e.LeftButton == MouseButtonState.Released && previousMouseEvent == MouseButtonState.Pressed)
			{
				if (artboardToolViewModel.currentTool == ToolType.Line || artboardToolViewModel.currentTool == ToolType.Rect || artboardToolViewModel.currentTool == ToolType.Ellipse || artboardToolViewModel.currentTool == ToolType.Text)
				{

					DrawCommand command = new DrawCommand(artboardToolViewModel.currentShape, mainCanvas);
					artboardToolViewModel.undoRedo.InsertCommand(command);
				}
				else if (artboardToolViewModel.currentTool == ToolType.Brush || artboardToolViewModel.currentTool == ToolType.Eraser || artboardToolViewModel.currentTool == ToolType.Arrow)
				{
					if (mainCanvas.Strokes?.Count > 0)
					{
						// For stroke tools, the newest stroke on the canvas is taken as the one
						// just drawn.
						StrocksCommand command = new StrocksCommand(mainCanvas.Strokes[mainCanvas.Strokes.Count - 1], mainCanvas);
						artboardToolViewModel.undoRedo.InsertCommand(command);
					}
				}
			}
			previousMouseEvent = e.LeftButton;
		}

		private void mainCanvas_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (artboardToolViewModel.currentTool == ToolType.Text)
			{
				// Window clicks stop going to MainCanvas_TextBox once the pointer leaves; the next
				// move over the canvas with the text tool adds it back.
				this.MouseDown -= artboardToolViewModel.MainCanvas_TextBox;
			}
		}

		#endregion
	}
}
