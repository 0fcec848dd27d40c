/*
 * Draws a straight arrow stroke from the first stylus point to the second: a shaft plus two short
 * head lines that meet at the end point. The head lines are placed by trigonometry from the
 * shaft's angle. Every line uses a pen built from the brush and thickness held by the shared
 * artboard tool view model, not from the drawing attributes passed in.
 */
using System;
using System.Windows.Ink;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace GarroTra.ViewModel
{
    public class CustomArrow : Stroke
    {
        private ArtboardToolViewModel artboardToolViewModel;

        public CustomArrow(StylusPointCollection points, ArtboardToolViewModel viewModel) : base(points)
        {
            this.artboardToolViewModel = viewModel;
            // Keeps its own copy of the points, so later edits to the caller's collection do not
            // move the arrow.
            this.StylusPoints = points.Clone();
        }

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            // Only the first two points are read, so the collection needs at least two.
            double x1 = StylusPoints[0].X, y1 = StylusPoints[0].Y;
            double x2 = StylusPoints[1].X, y2 = StylusPoints[1].Y;
            double shaftLength = Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
            const double maxHeadLength = 20.0;
            // The head is 20 units long unless the shaft is shorter; for example, a 10-unit shaft
            // gets a 10-unit head.
            double headLength = Math.Min(maxHeadLength, shaftLength);
            const double angle = Math.PI / 12;

            double gamma = Math.Atan((y2 - y1) / (x2 - x1));
            double beta1 = gamma - angle, x3, y3;
            double beta2 = gamma + angle, x4, y4;
            // Atan folds every direction into the range -90 to 90 degrees, so sign turns the head
            // offsets back along the shaft toward the start. Example: from (0,0) to (100,0), gamma
            // is 0 and sign is -1, so the head ends land near (80.68, 5.18) and (80.68, -5.18), 15
            // degrees either side of the shaft.
            int sign = x2 >= x1 ? -1 : 1;
            x3 = x2 + sign * headLength * Math.Cos(beta1);
            y3 = y2 + sign * headLength * Math.Sin(beta1);
            x4 = x2 + sign * headLength * Math.Cos(beta2);
            y4 = y2 + sign * headLength * Math.Sin(beta2);

            Point point1 = new Point(x3, y3);
            Point point2 = new Point(x4, y4);


            PathGeometry mainPathGeometry = new PathGeometry();
            PathFigure mainPic = new PathFigure
            {
                StartPoint = (Point)StylusPoints[0],
                IsClosed = true,
                IsFilled = true
            };
            mainPic.Segments.Add(new LineSegment((Point)StylusPoints[1], isStroked: true));
            mainPathGeometry.Figures.Add(mainPic);
            
            Pen mainPen = new Pen
            {
                Brush = artboardToolViewModel.currentBrush,
                Thickness = artboardToolViewModel.currentBrushThickness,
                DashCap = PenLineCap.Round,
                LineJoin = PenLineJoin.Round,
                MiterLimit = 0.0
            };
            
            // No fill brush is passed, so the closed two-point figure only strokes the shaft line.
            drawingContext.DrawGeometry(null, mainPen, mainPathGeometry);

            mainPathGeometry = new PathGeometry();
            mainPic = new PathFigure { StartPoint = (Point)StylusPoints[1], IsClosed = true, IsFilled = true };
            // Each head line is its own figure starting at the tip, drawn with the same pen as the
            // shaft.
            mainPic.Segments.Add(new LineSegment(point1, isStroked: true));
            mainPathGeometry.Figures.Add(mainPic);
            drawingContext.DrawGeometry(null, mainPen, mainPathGeometry);

            mainPathGeometry = new PathGeometry();
            mainPic = new PathFigure { StartPoint = (Point)StylusPoints[1], IsClosed = true, IsFilled = true };
            mainPic.Segments.Add(new LineSegment(point2, isStroked: true));
            mainPathGeometry.Figures.Add(mainPic);
            drawingContext.DrawGeometry(null, mainPen, mainPathGeometry);
        }
    }
}
