/*
 * Base window for the dialogs, styled by its own default style. Each time a template is applied,
 * it looks up an optional title bar panel and close and minimize buttons by part name. It wires
 * them to drag, close and minimize the window. Handlers on the previous parts are detached before
 * the new template is read, so re-templating leaves no duplicate subscriptions. Setting
 * ContentHeight or ContentWidth sizes the window to that value plus 20.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GarroTra.View.Dialogs
{
    /// <summary>
    /// 基础的窗体类
    /// </summary>
    [TemplatePart(Name = PART_TitleBar, Type = typeof(Panel))]
    [TemplatePart(Name = PART_CloseButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_MinimizeButton, Type = typeof(ButtonBase))]
    public class CommonWindow : Window
    {

        #region 属性

        /// <summary>
        /// 标题栏
        /// </summary>
        private const string PART_TitleBar = nameof(PART_TitleBar);

        /// <summary>
        /// 关闭按钮
        /// </summary>
        private const string PART_CloseButton = nameof(PART_CloseButton);

        /// <summary>
        /// 最小化按钮
        /// </summary>
        private const string PART_MinimizeButton = nameof(PART_MinimizeButton);

        /// <summary>
        /// CanMinimize defaults to true and has no change callback here; this class never reads it.
        /// </summary>
        public static readonly DependencyProperty CanMinimizeProperty =
            DependencyProperty.Register(nameof(CanMinimize),
            typeof(bool),
            typeof(CommonWindow),
            new PropertyMetadata(true));

        /// <summary>
        /// The callback adds a fixed 20 to the requested content height, so ContentHeight 300 makes
        /// the window 320 tall. It runs only on a change, so the default 0 never resizes the
        /// window.
        /// </summary>
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register(nameof(ContentHeight),
            typeof(double),
            typeof(CommonWindow),
            new PropertyMetadata(0D, (s, e) =>
            {
                if (e.NewValue is double height)
                    ((Window)s).Height = height + 20;
            }));

        /// <summary>
        /// The same rule applies to width: ContentWidth 400 gives a window 420 wide.
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register(nameof(ContentWidth),
            typeof(double),
            typeof(CommonWindow),
            new PropertyMetadata(0D, (s, e) =>
            {
                if (e.NewValue is double width)
                    ((Window)s).Width = width + 20;
            }));

        public bool CanMinimize
        {
            get => (bool)GetValue(CanMinimizeProperty);
            set => SetValue(CanMinimizeProperty, value);
        }

        public double ContentHeight
        {
            get => (double)GetValue(ContentHeightProperty);
            set => SetValue(ContentHeightProperty, value);
        }

        public double ContentWidth
        {
            get => (double)GetValue(ContentWidthProperty);
            set => SetValue(ContentWidthProperty, value);
        }

        #endregion

        #region 构造

        public CommonWindow()
        {
            // Because this is set in the base constructor, subclasses also take the style keyed by
            // CommonWindow, and their template parts come from that style.
            DefaultStyleKey = typeof(CommonWindow);
        }

        #endregion

        #region 事件

        public override void OnApplyTemplate()
        {
            // Removal runs first, while the part fields still point at the old template;
            // AddHandlers then overwrites those fields with the new parts.
            RemoveHandlers();
            base.OnApplyTemplate();
            AddHandlers();
        }

        private void AddHandlers()
        {
            // Each part is optional: a missing or wrongly typed part yields null through the as
            // cast, and its behaviour is simply not wired.
            _minimizeButton = GetTemplateChild(PART_MinimizeButton) as ButtonBase;
            _closeButton = GetTemplateChild(PART_CloseButton) as ButtonBase;
            _titleBar = GetTemplateChild(PART_TitleBar) as Panel;

            if (_titleBar != null)
            {
                _titleBar.MouseLeftButtonDown += _titleBar_MouseLeftButtonDown;
            }
            if (_closeButton != null)
            {
                _closeButton.Click += _closeButton_Click;
            }
            if (_minimizeButton != null)
            {
                _minimizeButton.Click += _minimizeButton_Click;
            }
        }

        private void RemoveHandlers()
        {
            if (_titleBar != null)
            {
                _titleBar.MouseLeftButtonDown -= _titleBar_MouseLeftButtonDown;
            }
            if (_closeButton != null)
            {
                _closeButton.Click -= _closeButton_Click;
            }
            if (_minimizeButton != null)
            {
                _minimizeButton.Click -= _minimizeButton_Click;
            }
        }

        private void _minimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void _titleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, so the state is checked before calling
            // it.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        #endregion
        /// <summary>
        /// These are the parts of the currently applied template, kept so their handlers can be
        /// detached when the template changes.
        /// </summary>
        private Panel _titleBar;
        private ButtonBase _closeButton;
        private ButtonBase _minimizeButton;
    }
}
