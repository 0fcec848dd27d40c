/*
 * Draws a resizable, movable selection frame on top of a screen element and reports the user's
 * pointer gestures through events. The box is a Border whose child canvas holds eight small square
 * handles, placed again on every size change around the corners and edge midpoints. Pressing a
 * handle or the one-unit border zone records lockDot in screen coordinates and the grabbed side or
 * corner in mousePoint. Later moves with the left button held raise DragSize, while pressing the
 * interior moves the whole box on its parent Canvas, clamped to the given screen size. Releasing
 * the button clears both the lock and the move mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;

namespace GarroTra.CustomControl
{
    public class ScreenBox : Border
    {
        /// <summary>
        /// Four corner handles plus the midpoints of the top, right, bottom and left edges; the
        /// cursor each one is given later is what identifies the side or corner it drags.
        /// </summary>
        private Rectangle   //四个角落的实心方块
            topLeft,
            nsTop,
            topRight,
            weRight,
            botRight,
            nsBot,
            botLeft,
            weLeft;

        /// <summary>
        /// Transparent child canvas that hosts the handles and is kept at the box's size in
        /// ScreenBox_SizeChanged.
        /// </summary>
        private Canvas can;

        //固定点（当为 -1,-1）代表没有选中的点。
        private Point lockDot;//左键按下时候，锁定的点
        /// <summary>
        /// Set to (-1,-1) whenever the left button is up; together with a set lockDot it gates
        /// DragSize.
        /// </summary>
        private Point moveDot;//当按住左键时候，移动的点
        /// <summary>
        /// Last accepted pointer position in screen coordinates, used as the base for the next
        /// whole-box move step.
        /// </summary>
        private Point previousPoint;//预存点
        /// <summary>
        /// Side, corner or middle under the pointer; set by handle presses and recomputed on every
        /// mouse move.
        /// </summary>
        private RectPoint mousePoint;

        public RectPoint MouseOnPoint
        {
            get { return mousePoint; }
        }

        /// <summary>
        /// Settable from outside; writing (-1,-1) here cancels the lock, so DragSize stops firing
        /// until the next press.
        /// </summary>
        public Point LockPoint
        {
            get { return this.lockDot; }
            set { this.lockDot = value; }
        }

        public Point CurrentPoint
        {
            get { return this.moveDot; }
        }

        //是否选择整体移动
        bool isMoveAll;

        /// <summary>
        /// Box rectangle in the screen element's coordinates: the box origin translated into screen
        /// space, sized by the explicit Width and Height rather than the rendered size.
        /// </summary>
        public Rect SelectRect
        {
            get { return new Rect(this.TranslatePoint(new Point(0, 0), screen), new Size(this.Width, this.Height)); }
        }

        /// <summary>
        /// Bounds used to clamp whole-box moves and to ignore pointer positions outside the screen;
        /// supplied by the public constructor.
        /// </summary>
        int screen_width;
        int screen_height;

        UIElement screen;

        /// <summary>
        /// 強行為控件指定寬高
        /// </summary>
        /// <param name="screenCanvas"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public ScreenBox(UIElement screenCanvas, int width, int height) : this()
        {
            screen = screenCanvas;
            screen_height = height;
            screen_width = width;
        }

        /// <summary>
        /// Builds the handles and wires the events; reachable only through the public constructor,
        /// which then stores the screen element and its size.
        /// </summary>
        private ScreenBox()
        {
            //四个角落的方块初始化
            topLeft = new Rectangle();
            nsTop = new Rectangle();
            topRight = new Rectangle();
            weRight = new Rectangle();
            botRight = new Rectangle();
            nsBot = new Rectangle();
            botLeft = new Rectangle();
            weLeft = new Rectangle();

            can = new System.Windows.Controls.Canvas();


            // Starts at zero size, so nothing shows until a caller sizes the box; each later size
            // change moves the handles.
            this.Width = this.Height = 0;


            // (-1,-1) is the "nothing locked" marker that ScreenBox_MouseMove tests for.
            lockDot = new Point(-1, -1);
            moveDot = new Point(-1, -1);

            previousPoint = new Point(0, 0);

            this.SizeChanged += ScreenBox_SizeChanged;

            this.Child = can;

            // A fully transparent brush keeps the canvas invisible but still hit-testable, which
            // the Mouse.DirectlyOver check in ScreenBox_MouseLeftButtonDown needs to tell the
            // interior from a handle.
            can.Background = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));

            // Explicit z-order, so overlapping handles on a small box stack in this fixed order
            // regardless of the order they are added below.
            Panel.SetZIndex(topLeft, 1);
            Panel.SetZIndex(weLeft, 2);
            Panel.SetZIndex(botLeft, 3);
            Panel.SetZIndex(nsTop, 4);
            Panel.SetZIndex(topRight, 5);
            Panel.SetZIndex(nsBot, 6);
            Panel.SetZIndex(weRight, 7);
            Panel.SetZIndex(botRight, 8);

            can.Children.Add(topLeft);
            can.Children.Add(nsTop);
            can.Children.Add(topRight);
            can.Children.Add(weRight);
            can.Children.Add(botRight);
            can.Children.Add(nsBot);
            can.Children.Add(botLeft);
            can.Children.Add(weLeft);

            // All handles are 5 units square; ScreenBox_SizeChanged computes their offsets from
            // these sizes.
            topLeft.Width = topLeft.Height = weLeft.Width = weLeft.Height = nsTop.Height = nsTop.Width = topRight.Height = topRight.Width = weRight.Height = weRight.Width = botRight.Width = botRight.Height = nsBot.Height = nsBot.Width = botLeft.Width = botLeft.Height = 5;

            //边框样式
            Rectangle[] handles = new Rectangle[] { topLeft, nsTop, topRight, weRight, botRight, nsBot, botLeft, weLeft };
            SolidColorBrush handleBrush = new SolidColorBrush(Color.FromRgb(31, 195, 106));
            this.BorderBrush = handleBrush;

            //样式美化
            foreach (var item in handles)
            {
                item.Fill = handleBrush;
            }

            this.BorderThickness = new Thickness(1);

            // The handle cursors are more than a visual cue: SizeRect_MouseLeftButtonDown reads
            // them to decide which side or corner was grabbed.
            this.Cursor = Cursors.SizeAll;//鼠标默认为整体拉动样式
            topLeft.Cursor = botRight.Cursor = Cursors.SizeNWSE;
            nsTop.Cursor = nsBot.Cursor = Cursors.SizeNS;
            topRight.Cursor = botLeft.Cursor = Cursors.SizeNESW;
            weRight.Cursor = weLeft.Cursor = Cursors.SizeWE;

            // 添加事件
            topLeft.MouseLeftButtonDown += SizeRect_MouseLeftButtonDown;
            nsTop.MouseLeftButtonDown += SizeRect_MouseLeftButtonDown;
            topRight.MouseLeftButtonDown += SizeRect_MouseLeftButtonDown;
            weRight.MouseLeftButtonDown += SizeRect_MouseLeftButtonDown;
            botRight.MouseLeftButtonDown += SizeRect_MouseLeftButtonDown;
            nsBot.MouseLeftButtonDown += SizeRect_MouseLeftButtonDown;
            botLeft.MouseLeftButtonDown += SizeRect_MouseLeftButtonDown;
            weLeft.MouseLeftButtonDown += SizeRect_MouseLeftButtonDown;

            //图钉锁定
            topLeft.MouseLeftButtonUp += SizeRect_MouseLeftButtonUp;
            nsTop.MouseLeftButtonUp += SizeRect_MouseLeftButtonUp;
            topRight.MouseLeftButtonUp += SizeRect_MouseLeftButtonUp;
            weRight.MouseLeftButtonUp += SizeRect_MouseLeftButtonUp;
            botRight.MouseLeftButtonUp += SizeRect_MouseLeftButtonUp;
            nsBot.MouseLeftButtonUp += SizeRect_MouseLeftButtonUp;
            botLeft.MouseLeftButtonUp += SizeRect_MouseLeftButtonUp;
            weLeft.MouseLeftButtonUp += SizeRect_MouseLeftButtonUp;
            this.MouseLeftButtonUp += SizeRect_MouseLeftButtonUp;
            this.MouseMove += ScreenBox_MouseMove;
            this.MouseLeftButtonDown += ScreenBox_MouseLeftButtonDown;
        }

        /// <summary>
        /// Runs on every pointer move over the box or its handles. It picks the border cursor and
        /// mousePoint, tracks moveDot, raises DragSize while a lock is active, moves the whole box
        /// in move mode and finally forwards the event as Move.
        /// </summary>
        private void ScreenBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Position is in the box's own coordinates. y ≤ 1 or y ≥ ActualHeight counts as the
            // top or bottom border and is checked before left and right, so at a corner the
            // vertical cursor wins.
            Point p = e.GetPosition(this);
            //鼠标样式设置
            if (p.Y <= 1 || p.Y >= this.ActualHeight)
            {
                this.Cursor = Cursors.SizeNS;
            }
            else if (p.X <= 1 || p.X >= this.ActualWidth)
            {
                this.Cursor = Cursors.SizeWE;
            }
            else
            {
                this.Cursor = Cursors.SizeAll;
                // Only the interior sets Middle here; the border cases choose their side below
                // from the cursor just set.
                mousePoint = RectPoint.Middle;
            }

            if (this.Cursor == Cursors.SizeNS)
            {
                if (p.Y <= 1)
                {
                    mousePoint = RectPoint.Top;
                }
                else mousePoint = RectPoint.Bottom;
            }
            else if (this.Cursor == Cursors.SizeWE)
            {
                if (p.X <= 1)
                {
                    mousePoint = RectPoint.Left;
                }
                else mousePoint = RectPoint.Right;
            }

            //获取移动点。
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Screen coordinates, the same space as lockDot, so subscribers can compare the
                // two.
                moveDot = e.GetPosition(screen);
            }
            else
            {
                //赋一个无效值
                moveDot = new Point(-1, -1);
            }

            // Both points must be set: a press on a handle or on the border, and a held left
            // button.
            if (lockDot.X != -1 && lockDot.Y != -1 && moveDot.X != -1 && moveDot.Y != -1)
            {
                // The box does not resize itself here; DragSize subscribers get the grabbed side
                // or corner in mousePoint.
                if (DragSize != null)
                    DragSize(this, mousePoint);
            }

            if (isMoveAll)//是否是为整体移动
            {
                Point p2 = e.GetPosition(screen);

                // Pointer positions outside 0..screen size are ignored without updating
                // previousPoint, so the next in-bounds move steps from the last accepted point.
                if (p2.X > screen_width || p2.Y > screen_height || p2.Y < 0 || p2.X < 0) return;
                // New left is the old Canvas.Left plus the pointer's horizontal travel since the
                // last step. For example, screen width 800, box width 200, left 590 and a 20-unit
                // step give 610, which the next line pulls back to 600.
                double left = Canvas.GetLeft(this) + (p2.X - previousPoint.X);

                if (left + this.Width > screen_width) left = screen_width - this.Width;

                double top = Canvas.GetTop(this) + (p2.Y - previousPoint.Y);

                if (top + this.Height > screen_height) top = screen_height - this.Height;

                // Clamp to the left/top edge as well, so a fast drag stops at zero.
                if (left < 0) left = 0;
                if (top < 0) top = 0;
                Canvas.SetLeft(this, left);
                Canvas.SetTop(this, top);

                previousPoint = p2;
            }

            // Raised on every move, whether or not anything was dragged.
            if (Move != null)
                Move(sender, e);
        }


        /// <summary>
        /// Shared by every handle and the box body: ends resizing by putting lockDot back to the
        /// marker, and ends whole-box moving.
        /// </summary>
        private void SizeRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            lockDot = new Point(-1, -1);
            isMoveAll = false;
        }

        public event MouseButtonEventHandler DoubleClick;
        public event ScreenBoxEventHander ScreenPointMouseDown, DragSize, Move;
        /// <summary>
        /// Chooses between an edge resize and a whole-box move for a press on the box; presses on
        /// handles arrive here too by bubbling.
        /// </summary>
        private void ScreenBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click is reported and then still handled as a normal press.
            if (e.ClickCount == 2)
            {
                if (DoubleClick != null) DoubleClick(this, e);
            }

            Point p = e.GetPosition(this);
            // Null unless the innermost element under the pointer is a Canvas, that is, the
            // transparent inner canvas rather than a handle.
            Canvas overCanvas = Mouse.DirectlyOver as Canvas;

            // Same one-unit border zone as ScreenBox_MouseMove; mousePoint still holds the side
            // computed by the last move.
            if (p.Y <= 1 || p.Y >= this.ActualHeight || p.X <= 1 || p.X >= this.ActualWidth)
            {
                // Without a ScreenPointMouseDown subscriber, an edge press falls through and
                // starts a whole-box move instead.
                if (ScreenPointMouseDown != null && overCanvas != null)
                {
                    lockDot = e.GetPosition(screen);

                    ScreenPointMouseDown(this, this.Cursor, mousePoint);

                    if (DragSize != null)
                        DragSize(this, mousePoint);
                    return;
                }

            }

            // Interior press: enter move mode, with the press point as the base for the first move
            // step.
            if (overCanvas != null)
            {
                isMoveAll = true;
                previousPoint = e.GetPosition(screen);
            }
        }

        /// <summary>
        /// Press on a handle: locks the press point and works out the grabbed corner or side from
        /// the handle's cursor plus the sign of its canvas offset, because only left and top
        /// handles sit at -3.
        /// </summary>
        private void SizeRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            lockDot = e.GetPosition(screen);

            Rectangle handle = sender as Rectangle;

            double left = Canvas.GetLeft(handle);
            double top = Canvas.GetTop(handle);

            // With a 100×60 box, topLeft sits at left -3 and botRight at left 96, so a negative
            // left means the top-left corner; the other pairs split the same way on top or left.
            if (handle.Cursor == Cursors.SizeNWSE)
            {
                if (left < 0)
                {
                    mousePoint = RectPoint.LeftTop;
                }
                else mousePoint = RectPoint.RightBottom;
            }
            else if (handle.Cursor == Cursors.SizeNS)
            {
                if (top < 0)
                {
                    mousePoint = RectPoint.Top;
                }
                else mousePoint = RectPoint.Bottom;
            }
            else if (handle.Cursor == Cursors.SizeNESW)
            {
                if (top < 0)
                {
                    mousePoint = RectPoint.RightTop;
                }
                else mousePoint = RectPoint.LeftBottom;
            }
            else if (handle.Cursor == Cursors.SizeWE)
            {
                if (left < 0)
                {
                    mousePoint = RectPoint.Left;
                }
                else mousePoint = RectPoint.Right;
            }

            lockDot = e.GetPosition(screen);
            if (ScreenPointMouseDown != null)
                ScreenPointMouseDown(this, handle.Cursor, mousePoint);
        }

        /// <summary>
        /// Keeps the inner canvas the box's size and places each handle. Left and top ones go at -3
        /// so they overhang the edge, right and bottom ones at size minus 4, and edge handles are
        /// centred; for example, width 100 puts nsTop at 47.5 and topRight at 96.
        /// </summary>
        private void ScreenBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;

            can.Width = width;
            can.Height = height;

            Canvas.SetTop(topLeft, -3);
            Canvas.SetLeft(topLeft, -3);

            Canvas.SetTop(nsTop, -3);
            Canvas.SetLeft(nsTop, (width - nsTop.Width) / 2);

            Canvas.SetTop(topRight, -3);
            Canvas.SetLeft(topRight, width - topRight.Width + 1);

            Canvas.SetTop(weRight, (height - weRight.Height) / 2);
            Canvas.SetLeft(weRight, width - weRight.Width + 1);

            Canvas.SetTop(botRight, height - botRight.Height + 1);
            Canvas.SetLeft(botRight, width - botRight.Width + 1);

            Canvas.SetTop(nsBot, height - nsBot.Height + 1);
            Canvas.SetLeft(nsBot, (width - nsBot.Width) / 2);

            Canvas.SetTop(botLeft, height - botLeft.Height + 1);
            Canvas.SetLeft(botLeft, -3);

            Canvas.SetTop(weLeft, (height - weLeft.Height) / 2);
            Canvas.SetLeft(weLeft, -3);
        }

        public void SetWidth(double width)
        {
            SetWidth(width, false);
        }

        /// <summary>
        /// With isMove the box grows or shrinks to the left and keeps its right edge. For example,
        /// left 50 and width 100 → 120 give x = 20 and new left 30, so the right edge stays at 150.
        /// lockDot is then reset from the box origin in screen coordinates.
        /// </summary>
        public void SetWidth(double width, bool isMove)
        {
            if (isMove)
            {
                double x = width - this.Width;
                Canvas.SetLeft(this, Canvas.GetLeft(this) - x);
                this.lockDot = this.TranslatePoint(new Point(0, 0), screen);
            }
            this.Width = width;

        }

        public void SetHeight(double height)
        {
            SetHeight(height, false);
        }

        /// <summary>
        /// Vertical counterpart of SetWidth(double, bool): with isMove the bottom edge stays put
        /// and the top moves by the height change.
        /// </summary>
        public void SetHeight(double height, bool isMove)
        {
            if (isMove)
            {
                double y = height - this.Height;
                Canvas.SetTop(this, Canvas.GetTop(this) - y);
                this.lockDot = this.TranslatePoint(new Point(0, 0), screen);
            }
            this.Height = height;
        }
    }
}
