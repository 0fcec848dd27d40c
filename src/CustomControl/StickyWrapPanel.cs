/*
 * Lays children out left to right in rows, wrapping when the next one would pass the available
 * width, and always puts StickyItem after all other children so it fills what is left of the last
 * row. MeasureOverride and ArrangeOverride run the same row-breaking walk over DesiredSize, the
 * first to total the row heights and the second to place each child. The sticky item is skipped in
 * that walk wherever it sits in Children. Measuring adds StickyItem to Children when it is
 * missing, so setting the property is enough to show it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;

namespace GarroTra.CustomControl
{
    public class StickyWrapPanel : Panel
    {
        /// <summary>
        /// Element placed last and stretched to the row's right edge; null gives a plain wrap
        /// layout.
        /// </summary>
        public FrameworkElement StickyItem
        {
            get { return (FrameworkElement)GetValue(StickyItemProperty); }
            set { SetValue(StickyItemProperty, value); }
        }

        // Using a DependencyProperty as the backing store for StickyItem.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty StickyItemProperty =
            DependencyProperty.Register("StickyItem", typeof(FrameworkElement), typeof(StickyWrapPanel),
                new PropertyMetadata(null));

        /// <summary>
        /// Adds up the row heights, each row being as tall as its tallest child, and measures
        /// children with the panel's width but unlimited height.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double width = availableSize.Width;
            var infiniteSize = new Size(availableSize.Width, double.PositiveInfinity);

            double totalWidth = 0;
            double totalHeight = 0;

            var maxHeights = new List<double>();

            if (this.StickyItem != null && !Children.Contains(this.StickyItem))
            {
                Children.Add(this.StickyItem);
            }

            foreach (UIElement element in this.Children)
            {
                if (element != this.StickyItem)
                {
                    element.Measure(infiniteSize);
                    Size desiredSize = element.DesiredSize;

                    // A first item wider than the panel stays on its own first row, as Max() on
                    // an empty row would throw.
                    if (desiredSize.Width + totalWidth > width && maxHeights.Count > 0)
                    {
                        // Row is full: its tallest child adds to the total and a new row starts.
                        double maxHeight = maxHeights.Max();
                        maxHeights.Clear();
                        totalHeight += maxHeight;

                        totalWidth = 0;
                    }

                    totalWidth += desiredSize.Width;
                    maxHeights.Add(desiredSize.Height);
                }
            }

            if (this.StickyItem != null)
            {
                this.StickyItem.Measure(infiniteSize);
                Size stickyItemSize = this.StickyItem.DesiredSize;

                // The sticky item wraps by the same rule; if it fits, it joins the last row and
                // can raise that row's height.
                if (stickyItemSize.Width + totalWidth > width && maxHeights.Count > 0)
                {
                    double maxHeight = maxHeights.Max();
                    maxHeights.Clear();
                    totalHeight += maxHeight;
                }

                maxHeights.Add(stickyItemSize.Height);

                // Adds the final row, which now includes the sticky item.
                totalHeight += maxHeights.Max();
            }
            else if (maxHeights.Count > 0)
            {
                // Without a sticky item the last row's height still counts.
                totalHeight += maxHeights.Max();
            }

            // Claims the full available width, not the widest row; with unlimited width everything
            // is one row, and that row's width is the size.
            return new Size(double.IsInfinity(width) ? totalWidth + (this.StickyItem?.DesiredSize.Width ?? 0) : width, totalHeight);
        }

        /// <summary>
        /// Replays the measure walk with each DesiredSize and places children at running x/y
        /// offsets; returns the full size it was given.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double currentX = 0;
            double currentY = 0;

            double width = finalSize.Width;
            var maxHeights = new List<double>();

            foreach (UIElement element in this.Children)
            {
                if (element != this.StickyItem)
                {
                    Size desiredSize = element.DesiredSize;
                    // Example: at width 300, children 120, 120 and 150 wide put the third at x 0
                    // on a new row, with y equal to the taller of the first two.
                    if (currentX + desiredSize.Width > width && maxHeights.Count > 0)
                    {
                        double maxHeight = maxHeights.Max();
                        maxHeights.Clear();
                        currentX = 0;
                        currentY += maxHeight;
                    }

                    element.Arrange(new Rect(currentX, currentY, desiredSize.Width, desiredSize.Height));

                    currentX += desiredSize.Width;
                    maxHeights.Add(desiredSize.Height);
                }
            }

            if (this.StickyItem != null)
            {
                Size desiredSize = this.StickyItem.DesiredSize;
                // Row height for the sticky item: the tallest of the other children in the current
                // row, or its own height when that row is empty.
                double maxHeight = maxHeights.Count == 0 ? desiredSize.Height : maxHeights.Max();

                // Example: at width 300 after two 120-wide children, a 50-wide sticky item fits
                // and gets x 240 with width 60; an 80-wide one goes to a new row at x 0, with the
                // whole 300 width and its own height.
                if (desiredSize.Width + currentX > width && maxHeights.Count > 0)
                {
                    currentY += maxHeight;
                    currentX = 0;
                    this.StickyItem.Arrange(new Rect(currentX, currentY, width - currentX, desiredSize.Height));
                }
                else
                {
                    // Stretched from currentX to the right edge and to the row's height.
                    this.StickyItem.Arrange(new Rect(currentX, currentY, width - currentX, maxHeight));
                }
            }

            return finalSize;
        }
    }
}
