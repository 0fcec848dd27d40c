/*
 * Popup that centres itself horizontally on its placement target each time it opens and shows one
 * of two arrow polygons, arrowTop or arrowBottom. The Opened handler finds both arrows with the
 * recursive search GetChildren and computes the offset. It then uses the target's position
 * relative to the child panel to choose the arrow side and its left margin. If either arrow is
 * missing, nothing is changed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GarroTra.CustomControl
{
    public class CustomizePopup : Popup
    {

        public CustomizePopup()
        {
            Opened += CustomizePopup_Opened;
        }

        private void CustomizePopup_Opened(object sender, System.EventArgs e)
        {
            var arrowTop = this.GetChildren<Microsoft.Expression.Shapes.RegularPolygon>(this.Child, "arrowTop").FirstOrDefault();
            var arrowBottom = this.GetChildren<Microsoft.Expression.Shapes.RegularPolygon>(this.Child, "arrowBottom").FirstOrDefault();
            if (arrowTop == null || arrowBottom == null)
            {
                return;
            }
            var popup = sender as Popup;
            var stackPanel = popup.Child as StackPanel;
            var parent = popup.PlacementTarget as FrameworkElement;
            // MenuDropAlignment reverses the sign: target width 100 and panel width 200 give an
            // offset of -50 normally and 50 when it is set.
            if (SystemParameters.MenuDropAlignment)
            {
                popup.HorizontalOffset = (-parent.ActualWidth / 2) + (stackPanel.ActualWidth / 2);
            }
            else
            {
                popup.HorizontalOffset = (parent.ActualWidth / 2) - (stackPanel.ActualWidth / 2);
            }

            var pointTo = parent.TranslatePoint(new Point(0, 0), stackPanel);
            double margin;

            // A pointTo.X that differs from the requested offset means the panel did not land
            // centred, so the target's actual x position is added to move the arrow under it.
            if (pointTo.X != popup.HorizontalOffset)
            {
                margin = pointTo.X + (stackPanel.ActualWidth / 2) - (arrowTop.ActualWidth / 2);
            }
            else
            {
                margin = (stackPanel.ActualWidth / 2) - (arrowTop.ActualWidth / 2);
            }
            // A positive Y means the target's origin lies below the panel's top, so the popup sits
            // above it and the bottom arrow is used.
            if (pointTo.Y > 0)
            {
                arrowTop.Visibility = Visibility.Collapsed;
                arrowBottom.Visibility = Visibility.Visible;
                arrowBottom.Margin = new Thickness(margin - 90, -2, 0, 0);
            }
            else
            {
                arrowTop.Visibility = Visibility.Visible;
                arrowBottom.Visibility = Visibility.Collapsed;
                arrowTop.Margin = new Thickness(margin - 90, 0, 0, 0);
            }
        }

        /// <summary>
        /// Depth-first search that collects every descendant of type T whose Name equals childname,
        /// or every T when childname is null or empty. The children of a match are still searched,
        /// and results come in visual-tree pre-order.
        /// </summary>
        public List<T> GetChildren<T>(DependencyObject depen, string childname = null) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> children = new List<T>();
            int num = VisualTreeHelper.GetChildrenCount(depen);
            for (int i = 0; i < num; i++)
            {
                child = VisualTreeHelper.GetChild(depen, i);
                if (child is T)
                {
                    if ((child as T).Name == childname || string.IsNullOrEmpty(childname))
                        children.Add(child as T);
                }
                children.AddRange(GetChildren<T>(child, childname));
            }
            return children;
        }
    }
}
