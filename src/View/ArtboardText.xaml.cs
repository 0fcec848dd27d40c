/*
 * Defines a text box that sits on the render view's main canvas. It takes focus when loaded and
 * resizes to fit its text. When it loses focus, it removes itself from the canvas if empty, or
 * otherwise locks as read-only and disabled. With the Mouse tool, a locked box can be dragged:
 * mouse-down captures the mouse and records start points, mouse-move updates a TranslateTransform,
 * and mouse-up releases capture. Double-click reopens the box for editing. While the pointer is
 * over the close button, a press removes the box and the lost-focus handler is detached.
 */
using GarroTra.Utilities;
using GarroTra.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Forms=System.Windows.Forms;
using Drawing = System.Drawing;
namespace GarroTra.View
{
    /// <summary>
    /// ArtboardText.xaml 的交互逻辑
    /// </summary>
    public partial class ArtboardText
    {
        /// <summary>
        /// True only between a mouse-down that began a drag and the matching mouse-up; move events
        /// ignore the pointer otherwise.
        /// </summary>
        private bool _isMouseDown = false;
        /// <summary>
        /// Pointer position relative to this control at drag start; move events subtract it to get
        /// the drag offset.
        /// </summary>
        private Point _mouseDownPosition;
        /// <summary>
        /// Transform offset at drag start, to which the pointer offset is added; for example, a
        /// start offset (10,5) plus a (3,4) move gives (13,9).
        /// </summary>
        Point _mouseDownControlPosition = new Point();

        private ArtboardTextViewModel artboardTextViewModel;
        private ArtboardToolViewModel artboardToolViewModel;
        /// <summary>
        /// Set by the close button's enter and leave handlers; while true, a mouse-down deletes the
        /// box instead of starting a drag.
        /// </summary>
        private bool isEnterCloseBtn = false;
        /// <summary>
        /// Provides the window whose mainCanvas holds this control; every removal goes through it.
        /// </summary>
        private RenderViewModel renderViewModel;

        public ArtboardText(ArtboardToolViewModel viewModel,RenderViewModel render)
        {
            InitializeComponent();
            renderViewModel = render;
            artboardToolViewModel = viewModel;
            artboardTextViewModel = new ArtboardTextViewModel();
            this.Loaded += ArtboardText_loaded;
            this.DataContext = artboardTextViewModel;
            // This handler is detached and reattached by the close button's enter and leave
            // handlers, so those must stay paired or it would run twice or not at all.
            this.LostFocus += ArtboardTextBox_LostFocus;
           
        }

        /// <summary>
        /// 鼠标双击控件获取焦点
        /// </summary>
        private void ArtboardText_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the Mouse tool can unlock a finished box for editing; other tools leave
            // double-click without effect.
            if (artboardToolViewModel.currentTool == ToolType.Mouse)
            {
                artboardTextBox.IsReadOnly = false;
                artboardTextBox.Focus();
            }
            
        }
        private void ArtboardText_loaded(object sender,RoutedEventArgs e)
        {
            artboardTextBox.Focus();
        }
        private void ArtboardTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box is removed when it loses focus, so a click that never received text
            // leaves nothing on the canvas.
            if (StringHelper.IsNullOrEmpty(artboardTextBox.Text))//如果还没有输入任何文字
            {
                renderViewModel._win.mainCanvas.Children.Remove(this);
            }
            else
            {
                artboardTextBox.IsReadOnly = true;
                // Disabling also stops it taking focus; artboardTextBox_MouseEnter re-enables it
                // under the Mouse tool so it can be dragged or double-clicked.
                artboardTextBox.IsEnabled = false;
            }
               
        }

        /// <summary>
        /// 动态修改输入框的长度
        /// </summary>
        private void ArtboardTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Measures the text with GDI TextRenderer, using a System.Drawing font built from the
            // WPF family name and size, and disposes the font right after.
            System.Drawing.Font drawFont = new System.Drawing.Font(artboardTextBox.FontFamily.ToString(), (float)artboardTextBox.FontSize);
            System.Drawing.Size size = Forms.TextRenderer.MeasureText(artboardTextBox.Text, drawFont);
            drawFont.Dispose();
            // The measured width is scaled by 0.75, so a 200-pixel measurement gives a
            // 150-unit-wide box; the height is used as measured.
            artboardTextBox.Width = size.Width*0.75f;
            artboardTextBox.Height = size.Height;
        }

        #region 拖拽效果
        private void TextBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing while over the close button deletes the box and returns before any drag
            // state is set.
            if (isEnterCloseBtn)
            {
                renderViewModel._win.mainCanvas.Children.Remove(this);
                return;
            }

            // Dragging is allowed only for a box that already holds text and is locked, and only
            // under the Mouse tool.
            if(artboardTextBox.IsReadOnly==true&& artboardToolViewModel.currentTool == ToolType.Mouse)//如果是已经输入过内容了，并且是鼠标模式
            {
                Control control = sender as Control;
                _isMouseDown = true;
                _mouseDownPosition = e.GetPosition(this);

                // Reuses an existing TranslateTransform or installs a new one, so MouseMove can
                // always cast RenderTransform to TranslateTransform once _isMouseDown is set.
                TranslateTransform controlTransform = control.RenderTransform as TranslateTransform;
                if (controlTransform == null)
                {
                    controlTransform = new TranslateTransform();
                    control.RenderTransform = controlTransform;
                }
                _mouseDownControlPosition = new Point(controlTransform.X, controlTransform.Y);
                // Capturing the mouse keeps move and up events coming here even when the pointer
                // outruns the box.
                control.CaptureMouse();
            }
            

        }
        private void TextBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isMouseDown&& artboardToolViewModel.currentTool == ToolType.Mouse)
            {
                Control control = sender as Control;
                // Offset of the pointer since the drag began, relative to this control.
                Vector diff = e.GetPosition(this) - _mouseDownPosition;
                TranslateTransform controlTransform = control.RenderTransform as TranslateTransform;
                controlTransform.X = _mouseDownControlPosition.X + diff.X;
                controlTransform.Y = _mouseDownControlPosition.Y + diff.Y;
            }
        }
        private void TextBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_isMouseDown&& artboardToolViewModel.currentTool == ToolType.Mouse)
            {
                Control control = sender as Control;
                _isMouseDown = false;
                // Releasing capture together with clearing the flag ends the drag; later moves no
                // longer shift the box.
                control.ReleaseMouseCapture();
            }
        }
        private void artboardTextBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

            // Each time the pointer enters, the current tool name is copied to the text view model
            // for its bindings.
            artboardTextViewModel.TbxToolType = artboardToolViewModel.currentTool.ToString();
            if (artboardToolViewModel.currentTool == ToolType.Mouse)
            {
                
                artboardTextBox.IsEnabled = true;//鼠标进入控件激活
            }
            
        }

        private void closeBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            isEnterCloseBtn = true;
            // Detached while hovering the close button, so the focus change from a press there
            // does not lock the box or remove it a second time.
            this.LostFocus -= ArtboardTextBox_LostFocus;
        }

        private void closeBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            isEnterCloseBtn = false;
            this.LostFocus += ArtboardTextBox_LostFocus;
        }

        #endregion

       
    }
}
