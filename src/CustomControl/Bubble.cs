/*
 * Content control that holds the geometry and spacing values for a speech-bubble look: a polygon
 * point list, a stroke thickness, and separate margins for the polygon, the border and the
 * content. Only StrokeThickness has behaviour of its own. It copies its value into
 * BorderThickness, so setting it also sizes the control's border evenly on all sides.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GarroTra.CustomControl
{
    public class Bubble : ContentControl
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
            "Points", typeof(PointCollection), typeof(Bubble), new PropertyMetadata(new PointCollection()));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness", typeof(double), typeof(Bubble), new PropertyMetadata(0d, (s, e) =>
            {
                if (s is Bubble)
                {
                    (s as Bubble).BorderThickness = new Thickness((double)e.NewValue);
                }
            }));

        /// <summary>
        /// The three margin properties register no metadata, so an unset one reads as a zero
        /// Thickness, and nothing in this class reads them.
        /// </summary>
        public static readonly DependencyProperty PolygonMarginProperty = DependencyProperty.Register(
            "PolygonMargin", typeof(Thickness), typeof(Bubble));

        public static readonly DependencyProperty BorderMarginProperty = DependencyProperty.Register(
            "BorderMargin", typeof(Thickness), typeof(Bubble));

        public static readonly DependencyProperty ContentMarginProperty = DependencyProperty.Register(
            "ContentMargin", typeof(Thickness), typeof(Bubble));

        /// <summary>
        /// The wrappers go through GetValue/SetValue, so values from bindings, styles or templates
        /// show up here as well.
        /// </summary>
        public PointCollection Points
        {
            get { return (PointCollection)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public Thickness PolygonMargin
        {
            get { return (Thickness)GetValue(PolygonMarginProperty); }
            set { SetValue(PolygonMarginProperty, value); }
        }

        public Thickness BorderMargin
        {
            get { return (Thickness)GetValue(BorderMarginProperty); }
            set { SetValue(BorderMarginProperty, value); }
        }

        public Thickness ContentMargin
        {
            get { return (Thickness)GetValue(ContentMarginProperty); }
            set { SetValue(ContentMarginProperty, value); }
        }

    }
}
