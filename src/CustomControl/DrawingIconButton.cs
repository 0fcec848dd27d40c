/*
 * Button that carries an icon brush with its width and height, resting and pressed backgrounds,
 * and a text string, all as dependency properties a style can bind to. Like DrawingButton, its
 * static constructor redirects DefaultStyleKey, so the style keyed by this type replaces the
 * Button style. No other behaviour lives here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GarroTra.CustomControl
{
    public class DrawingIconButton : Button
    {
        /// <summary>
        /// Icon is a Brush, not an image source, so a DrawingBrush or ImageBrush can supply the
        /// picture; it defaults to solid black.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(
            "Icon",
            typeof(Brush),
            typeof(DrawingIconButton),
            new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// IconWidth and IconHeight have no metadata and so default to 0.
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty =
            DependencyProperty.Register("IconWidth", typeof(double), typeof(DrawingIconButton));

        public static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.Register("IconHeight", typeof(double), typeof(DrawingIconButton));

        /// <summary>
        /// Background defaults are LightBlue at rest and DarkBlue when pressed; this type has no
        /// mouse-over brush.
        /// </summary>
        public static readonly DependencyProperty DefaultBackgroundProperty =
            DependencyProperty.Register(
            "DefaultBackground",
            typeof(Brush),
            typeof(DrawingIconButton),
            new PropertyMetadata(Brushes.LightBlue));

        public static readonly DependencyProperty PressedBackgroundProperty =
            DependencyProperty.Register(
            "PressedBackground",
            typeof(Brush),
            typeof(DrawingIconButton),
            new PropertyMetadata(Brushes.DarkBlue));

        /// <summary>
        /// Text defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(DrawingIconButton), new PropertyMetadata(string.Empty));

        static DrawingIconButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawingIconButton), new FrameworkPropertyMetadata(typeof(DrawingIconButton)));
        }

        public Brush Icon
        {
            get { return (Brush)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }

        public Brush DefaultBackground
        {
            get { return (Brush)GetValue(DefaultBackgroundProperty); }
            set { SetValue(DefaultBackgroundProperty, value); }
        }

        public Brush PressedBackground
        {
            get { return (Brush)GetValue(PressedBackgroundProperty); }
            set { SetValue(PressedBackgroundProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
