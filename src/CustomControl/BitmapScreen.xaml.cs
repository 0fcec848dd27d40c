/*
 * Takes a snapshot of the primary screen, shows it across a full-screen window, and lets the user
 * drag out and resize a selection box; on confirm, the whole snapshot or the cropped part is saved
 * as BMP to the given path and handed to ClipboardHelper.SetImage. A left-button press records
 * downPoint. A move of more than 4 pixels creates the ScreenBox. Later moves resize it from the
 * handle held in mpoint, and handle presses reported by the box set mpoint again. Releasing the
 * button shows the button panel. Escape or Cancel first drops the selection and only then closes;
 * the _isHandle flag stops ok() from saving twice.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Drawing;
using GarroTra.Utilities;
using Point = System.Windows.Point;

namespace GarroTra.CustomControl
{
    /// <summary>
    /// BitmapScreen.xaml 的交互逻辑
    /// </summary>
    public partial class BitmapScreen : Window
    {
        private Bitmap bmpScreen;//全屏
        private Window part;
        /// <summary>
        /// Canvas position of the last left-button press made while no selection exists; it anchors
        /// a newly created selection.
        /// </summary>
        private Point downPoint;
        private ScreenBox screen;
        /// <summary>
        /// True while a left-button drag resizes the selection; any mouse move with the button
        /// released clears it.
        /// </summary>
        private bool isDrag;
        /// <summary>
        /// The edge or corner currently being dragged; it flips to the opposite side when the
        /// pointer crosses the far edge of the selection.
        /// </summary>
        private RectPoint mpoint;
        private string savePath;
        /// <summary>
        /// Pixel size of the primary screen; used for the snapshot and passed to each new
        /// ScreenBox.
        /// </summary>
        private int screen_width, screen_height;
        /// <summary>
        /// Set at the start of ok(), so double-clicks and button clicks cannot save twice; only an
        /// empty selection resets it.
        /// </summary>
        private bool _isHandle;
        /// <summary>
        /// Chains to the parameterless constructor, so the screen is already captured by the time
        /// the path and handlers are stored.
        /// </summary>
        public BitmapScreen(Window win, string saveImage) : this()
        {
            this.savePath = saveImage;
            part = win;
            this.Closed += BitmapScreen_Closed;
            this.MouseDoubleClick += BitmapScreen_MouseDoubleClick;
            _isHandle = false;
        }
        void BitmapScreen_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ok();
        }
        /// <summary>
        /// The capture runs in the constructor, before the window can be shown, so the bitmap holds
        /// only what is on screen beneath it.
        /// </summary>
        public BitmapScreen()
        {
            //为了解决多显示器，获取显示器的分辨率
            var primaryScreen = System.Windows.Forms.Screen.PrimaryScreen;
            screen_width = primaryScreen.Bounds.Size.Width;
            screen_height = primaryScreen.Bounds.Size.Height;

            bmpScreen = new System.Drawing.Bitmap(screen_width, screen_height);
            System.Drawing.Graphics captureGraphics = System.Drawing.Graphics.FromImage(bmpScreen);
            // Clears the bitmap to transparent before the copy fills it.
            captureGraphics.Clear(System.Drawing.Color.Transparent);
            captureGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            captureGraphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            captureGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // The source origin (0,0) is the top-left of the primary screen, so only that monitor
            // is copied.
            captureGraphics.CopyFromScreen(new System.Drawing.Point(0, 0), new System.Drawing.Point(0, 0), new System.Drawing.Size(screen_width, screen_height), CopyPixelOperation.SourceCopy);
            captureGraphics.Dispose();


            InitializeComponent();
            // The window and the original geometry take the same numbers as the bitmap, but as WPF
            // units.
            this.Width = primaryScreen.Bounds.Size.Width;
            this.Height = primaryScreen.Bounds.Size.Height;
            this.Left = 0;
            this.Top = 0;
            original.Rect = new Rect(0, 0, primaryScreen.Bounds.Size.Width, primaryScreen.Bounds.Size.Height);
            this.KeyDown += BitmapScreen_KeyDown;
            this.Loaded += BitmapScreen_Loaded;
            this.Cursor = System.Windows.Input.Cursors.Cross;

            // Encodes the snapshot as BMP into memory and loads it as a BitmapImage, so the window
            // shows it as its background fill.
            MemoryStream ms = new MemoryStream();
            bmpScreen.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.StreamSource = ms;
            bi.EndInit();
            img.Fill = new ImageBrush(bi) { Stretch = Stretch.UniformToFill };
            this.MouseLeftButtonDown += new MouseButtonEventHandler(BitmapScreen_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(BitmapScreen_MouseLeftButtonUp);
            this.MouseMove += new MouseEventHandler(BitmapScreen_MouseMove);
            txtTip.MouseEnter += txtTip_MouseEnter;
        }

        private void BitmapScreen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A button release before any selection exists does nothing.
            if (screen == null)
                return;
            spButton.Visibility = Visibility.Visible;
            // Places the button panel 6 px below the bottom edge and 70 px left of the right edge;
            // a selection at left 100, top 50, size 200x80 gives margin (230, 136).
            spButton.Margin = new Thickness(Canvas.GetLeft(screen) + screen.Width - 70, Canvas.GetTop(screen) + screen.Height + 6, 0, 0);
        }
        private void BitmapScreen_MouseMove(object sender, MouseEventArgs e)
        {

            // Dragging only continues while the left button is held down.
            if (e.LeftButton == MouseButtonState.Released)
            {
                isDrag = false;
                return;
            }
            var p = e.GetPosition(can);
            if (screen == null)//父控件绑定鼠标左键按下事件开始绘制原点
            {
                // A selection appears only after the pointer moves more than 4 px on both axes; a
                // flat 10 px horizontal drag creates nothing.
                if (Math.Abs(p.X - downPoint.X) > 4 && Math.Abs(p.Y - downPoint.Y) > 4)
                {
                    // The new box starts at downPoint and is sized by ChangeSize; the drag then
                    // continues on the bottom-right handle.
                    screen = new ScreenBox(can, screen_width, screen_height);
                    screen.SizeChanged += Screen_SizeChanged;
                    screen.Move += Screen_Move;
                    can.Children.Add(screen);
                    Canvas.SetLeft(screen, downPoint.X);
                    Canvas.SetTop(screen, downPoint.Y);
                    ChangeSize(downPoint, p);
                    screen.LockPoint = downPoint;
                    mpoint = RectPoint.RightBottom;
                    isDrag = true;
                    screen.ScreenPointMouseDown += screen_ScreenPointMouseDown;
                    screen.DoubleClick += screen_DoubleClick;
                    // Returning here keeps this first move from also being applied as a resize.
                    return;
                }
            }

            if (isDrag)//子控件绑定鼠标左键按下不放开改变控件位置
            {
                // x and y are the pointer position relative to the selection's top-left. For right
                // or bottom handles they become the new width or height. For left or top handles,
                // Width - x shrinks the box from that side, with the same true flag that
                // ChangeSize passes for a negative drag.
                var t = screen.TranslatePoint(new Point(0, 0), can);
                var x = p.X - t.X;
                var y = p.Y - t.Y;
                int minValue = 0;
                switch (mpoint)
                {
                    case RectPoint.LeftTop:
                        {
                            // When the pointer passes the opposite edge, the size first clamps to
                            // 0; only a further move while the width is already 0 switches the
                            // handle. Example: a width of 5 with x = -3 gives width 0, and the
                            // next move with x < 0 switches sides.
                            if (screen.Width - x < minValue && screen.Width == minValue)
                            {
                                // Clears the Left bit and sets the Right bit, so the corner handle
                                // keeps its vertical side and now drags the other horizontal edge.
                                mpoint ^= RectPoint.Left;
                                mpoint |= RectPoint.Right;
                            }
                            else if (screen.Width - x < minValue)
                                screen.SetWidth(0, true);
                            else
                                screen.SetWidth(screen.Width - x, true);
                            if (screen.Height - y < minValue && screen.Height == minValue)
                            {
                                mpoint ^= RectPoint.Top;
                                mpoint |= RectPoint.Bottom;
                            }
                            else if (screen.Height - y < minValue)
                                screen.SetHeight(0, true);
                            else
                                screen.SetHeight(screen.Height - y, true);
                            break;
                        }
                    case RectPoint.LeftBottom:
                        {
                            if (screen.Width - x < minValue && screen.Width == minValue)
                            {
                                mpoint ^= RectPoint.Left;
                                mpoint |= RectPoint.Right;
                            }
                            else if (screen.Width - x < minValue)
                                screen.SetWidth(0, true);
                            else
                                screen.SetWidth(screen.Width - x, true);
                            // The bottom side of this corner uses y directly, as in the Bottom
                            // case.
                            if (y < minValue && screen.Height == minValue)
                            {
                                mpoint ^= RectPoint.Bottom;
                                mpoint |= RectPoint.Top;
                            }
                            else if (y < minValue)
                                screen.SetHeight(0);
                            else
                                screen.SetHeight(y);
                            break;
                        }
                    case RectPoint.Left:
                        {
                            if (screen.Width - x < minValue && screen.Width == minValue)
                            {
                                // A single-edge handle is replaced outright by the opposite edge.
                                mpoint = RectPoint.Right;
                            }
                            else if (screen.Width - x < minValue)
                                screen.SetWidth(0, true);
                            else
                                screen.SetWidth(screen.Width - x, true);
                            break;
                        }
                    case RectPoint.Top:
                        {
                            // The literal 0 here equals minValue.
                            if ((screen.Height - y) < minValue && screen.Height == 0)
                            {
                                mpoint = RectPoint.Bottom;
                            }
                            else if (screen.Height - y < minValue)
                                screen.SetHeight(0, true);
                            else
                                screen.SetHeight(screen.Height - y, true);
                            break;
                        }
                    case RectPoint.Bottom:
                        {
                            if (y < minValue && screen.Height == minValue)
                            {
                                mpoint = RectPoint.Top;
                            }
                            else if (y < minValue)
                                screen.SetHeight(0);
                            else
                                screen.SetHeight(y);
                            break;
                        }
                    case RectPoint.Right:
                        {
                            // Right handle: x is the new width; below zero it clamps, then
                            // switches to Left.
                            if (x < minValue && screen.Width == minValue)
                            {
                                mpoint = RectPoint.Left;
                            }
                            else if (x < minValue)
                                screen.SetWidth(0);
                            else
                                screen.SetWidth(x);
                            break;
                        }
                    case RectPoint.RightTop:
                        {
                            if (x < minValue && screen.Width == minValue)
                            {
                                mpoint ^= RectPoint.Right;
                                mpoint |= RectPoint.Left;
                            }
                            else if (x < minValue)
                                screen.SetWidth(0);
                            else
                                screen.SetWidth(x);
                            if (screen.Height - y < minValue && screen.Height == minValue)
                            {
                                mpoint ^= RectPoint.Top;
                                mpoint |= RectPoint.Bottom;
                            }
                            else if (screen.Height - y < minValue)
                                screen.SetHeight(0, true);
                            else
                                screen.SetHeight(screen.Height - y, true);
                            break;
                        }
                    case RectPoint.RightBottom:
                        {
                            if ((x) < minValue && screen.Width == minValue)
                            {
                                mpoint ^= RectPoint.Right;
                                mpoint |= RectPoint.Left;
                            }
                            else if (x < minValue)
                                screen.SetWidth(0);
                            else
                                screen.SetWidth(x);
                            if (y < minValue && screen.Height == minValue)
                            {
                                mpoint ^= RectPoint.Bottom;
                                mpoint |= RectPoint.Top;
                            }
                            else if (y < minValue)
                                screen.SetHeight(0);
                            else
                                screen.SetHeight(y);
                            break;
                        }
                    // No resize happens for these combined values; the selection keeps its size
                    // until a handle press sets mpoint again.
                    case RectPoint.LeftRight:
                    case RectPoint.TopBottom:
                    case RectPoint.LeftTopRight:
                    case RectPoint.LeftTopBottom:
                        {
                            ///当子控件错乱时阻止鼠标活动
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Moving or resizing the selection both route to updateRelated, so the cut-out rectangle
        /// follows the box.
        /// </summary>
        private void Screen_Move(object sender, params object[] args)
        {
            updateRelated();
        }
        private void Screen_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updateRelated();
        }
        /// <summary>
        /// Rebuilds transparentRect from the box's Canvas position and its Width and Height.
        /// </summary>
        private void updateRelated()
        {
            //更新挖空背景大小
            transparentRect.Rect = new Rect(Canvas.GetLeft(screen), Canvas.GetTop(screen), screen.Width, screen.Height);
        }
        /// <summary>
        /// Double-clicking the selection confirms; _isHandle in ok() also stops a second save if
        /// the window's own double-click handler runs.
        /// </summary>
        void screen_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            ok();
            e.Handled = true;
        }
        void txtTip_MouseEnter(object sender, MouseEventArgs e)
        {
            // The tip jumps between the left and right edges of the canvas each time the pointer
            // enters it; with a canvas 1920 wide and a tip 300 wide, it moves to left 1620.
            if (Canvas.GetLeft(txtTip) == 0)
            {
                Canvas.SetLeft(txtTip, can.ActualWidth - txtTip.ActualWidth);
            }
            else
            {
                Canvas.SetLeft(txtTip, 0);
            }
        }
        void screen_ScreenPointMouseDown(object sender, params object[] args)
        {
            // The second event argument carries the handle that was pressed; it becomes the resize
            // handle for the next moves.
            mpoint = (RectPoint)args[1];
            isDrag = true;
        }

        private void BitmapScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each press hides the button panel; downPoint changes only while no selection exists,
            // so pressing on an existing box does not start a new one.
            this.spButton.Visibility = Visibility.Collapsed;
            if (screen == null)
                downPoint = e.GetPosition(can);
        }

        private void BitmapScreen_Closed(object sender, EventArgs e)
        {
            // A cancelled capture releases the full-screen bitmap here as well.
            bmpScreen.Dispose();
        }
        void BitmapScreen_Loaded(object sender, RoutedEventArgs e)
        {
            // Shifts the window by half the difference between its actual size and the canvas
            // size; an ActualHeight of 1096 over a canvas 1080 high gives Top = -8.
            this.Top = -(((this.ActualHeight - can.Height) / 2));
            this.Left = -(((this.ActualWidth - can.Width) / 2));

        }
        void BitmapScreen_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                cancel();
            }
        }

        ///取消截屏
        void cancel()
        {
            // Cancelling is two-stage: the first call removes the selection and keeps the window
            // open; a call with no selection closes with DialogResult false.
            if (screen != null)
            {
                can.Children.Remove(screen);
                screen = null;
                return;
            }
            this.DialogResult = false;
            this.Close();
        }

        ///确定截屏
        void ok()
        {
            if (_isHandle)
                return;
            _isHandle = true;
            if (string.IsNullOrEmpty(savePath))
                return;
            // The parent folder of savePath is created before either save.
            FileFolderHelper.CreateParentFolder(savePath);
            if (screen == null)//未调整截屏部分
            {
                // With no selection the whole snapshot is saved.
                bmpScreen.Save(savePath, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            else
            {
                Rect rect = screen.SelectRect;//调整后截屏区域
                // A zero-width or zero-height selection returns without saving or closing, so the
                // window stays open and a later confirm can still save.
                if (rect.Width == 0 || rect.Height == 0)//截屏区域无效时不保存
                {
                    _isHandle = false;
                    return;
                }
                // Scale factors come from the main window's device transform and stay 1 if it has
                // no presentation source. At 144 DPI M11 is 1.5, so a selection at (100,50) sized
                // 200x100 reads source pixels (150,75) sized 300x150.
                var source = System.Windows.PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow);
                double widthFactor = 1;
                double heightFactor = 1;
                try
                {
                    if (source != null)
                    {
                        widthFactor = source.CompositionTarget.TransformToDevice.M11;//获取宽度缩放比率
                        heightFactor = source.CompositionTarget.TransformToDevice.M22;//获取高度缩放比率
                    }
                }
                catch (Exception ex)
                {

                }

                var realWidth = rect.Width * widthFactor;
                var realHeight = rect.Height * heightFactor;
                // The cast truncates: a width of 200.4 at factor 1.5 gives 300.6, which becomes
                // 300 pixels.
                System.Drawing.Bitmap img = new System.Drawing.Bitmap((int)realWidth, (int)realHeight);
                System.Drawing.Graphics g1 = System.Drawing.Graphics.FromImage(img);
                // The box and tip leave the canvas, and screen is cleared, before the crop is
                // drawn.
                can.Children.Remove(screen);
                can.Children.Remove(txtTip);
                screen = null;
                g1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                // The source and destination rectangles have the same size, so the region is
                // copied 1:1 to the top-left of the new bitmap.
                g1.DrawImage(bmpScreen, new System.Drawing.RectangleF(0f, 0f, (float)realWidth, (float)realHeight), new System.Drawing.RectangleF((float)(rect.Location.X * widthFactor), (float)(rect.Location.Y * heightFactor), (float)realWidth, (float)realHeight), GraphicsUnit.Pixel);
                g1.Dispose();
                img.Save(savePath, System.Drawing.Imaging.ImageFormat.Bmp);
                img.Dispose();
            }
            // The full-screen capture stays usable for every cancel and retry until a save
            // succeeds; closing the window disposes it too.
            bmpScreen.Dispose();
            ///保存剪贴图
            ClipboardHelper.SetImage(savePath);
            // DialogResult true tells the caller that savePath now holds the image.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Width and height are the absolute distances, and each flag is true when the drag went
        /// left or up; from (300,200) to (250,260) this gives SetWidth(50, true) and SetHeight(60,
        /// false).
        /// </summary>
        private void ChangeSize(Point p1, Point p2)
        {
            var x = p2.X - p1.X;
            var y = p2.Y - p1.Y;
            bool isMinusX = x < 0;
            bool isMinusY = y < 0;
            screen.SetWidth(Math.Abs(x), isMinusX);
            screen.SetHeight(Math.Abs(y), isMinusY);
        }

        /// <summary>
        /// The Cancel button follows the same two-stage path as Escape.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            cancel();
        }

        /// <summary>
        /// The OK button confirms like a double-click.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ok();
            e.Handled = true;
        }
    }
}
