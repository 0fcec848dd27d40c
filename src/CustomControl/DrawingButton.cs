/*
 * ToggleButton that exposes four brushes for its style to bind to: resting, mouse-over, pressed
 * and content. The class holds no logic of its own. Its static constructor points DefaultStyleKey
 * at this type, so WPF looks up the style keyed by DrawingButton instead of the ToggleButton
 * style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GarroTra.CustomControl
{
    public class DrawingButton : ToggleButton
    {
        /// <summary>
        /// Defaults are Transparent at rest, LightBlue on hover and DarkBlue when pressed.
        /// </summary>
        public static readonly DependencyProperty DefaultBrushProperty =
            DependencyProperty.Register(
            "DefaultBrush",
            typeof(Brush),
            typeof(DrawingButton),
            new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty MouseOverBrushProperty =
            DependencyProperty.Register(
            "MouseOverBrush",
            typeof(Brush),
            typeof(DrawingButton),
            new PropertyMetadata(Brushes.LightBlue));

        public static readonly DependencyProperty PressedBrushProperty =
            DependencyProperty.Register(
            "PressedBrush",
            typeof(Brush),
            typeof(DrawingButton),
            new PropertyMetadata(Brushes.DarkBlue));

        /// <summary>
        /// ContentBrush registers no metadata, so it reads null until a style or caller sets it.
        /// </summary>
        public static readonly DependencyProperty ContentBrushProperty =
        DependencyProperty.Register(
            "ContentBrush",
            typeof(Brush),
            typeof(DrawingButton));

        static DrawingButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawingButton), new FrameworkPropertyMetadata(typeof(DrawingButton)));
        }

        public Brush DefaultBrush
        {
            get { return (Brush)GetValue(DefaultBrushProperty); }
            set { SetValue(DefaultBrushProperty, value); }
        }

        public Brush MouseOverBrush
        {
            get { return (Brush)GetValue(MouseOverBrushProperty); }
            set { SetValue(MouseOverBrushProperty, value); }
        }

        public Brush PressedBrush
        {
            get { return (Brush)GetValue(PressedBrushProperty); }
            set { SetValue(PressedBrushProperty, value); }
        }

        public Brush ContentBrush
        {
            get { return (Brush)GetValue(ContentBrushProperty); }
            set { SetValue(ContentBrushProperty, value); }
        }
    }
}
