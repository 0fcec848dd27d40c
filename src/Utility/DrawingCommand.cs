/*
 * Undoable drawing steps for an InkCanvas behind the shared Execute/UnExecute pair of
 * IDrawCommand. DrawCommand adds a Shape to the canvas children or removes it, and StrocksCommand
 * does the same for an ink Stroke in the stroke collection. Each command holds one instance, so
 * UnExecute removes exactly the object its Execute added.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Shapes;

namespace GarroTra.Utility
{
    public class DrawCommand : IDrawCommand
    {
        private Shape shape;

        private InkCanvas canvas;

        public DrawCommand(Shape shape, InkCanvas canvas)
        {
            this.shape = shape;
            this.canvas = canvas;
        }

        public void Execute()
        {
            canvas.Children.Add(shape);
        }

        public void UnExecute()
        {
            canvas.Children.Remove(shape);
        }
    }

    public class StrocksCommand : IDrawCommand
    {
        private Stroke stroke;

        private InkCanvas canvas;

        public StrocksCommand(Stroke stroke, InkCanvas canvas)
        {
            this.stroke = stroke;
            this.canvas = canvas;
        }

        public void Execute()
        {
            canvas.Strokes.Add(stroke);
        }

        public void UnExecute()
        {
            canvas.Strokes.Remove(stroke);
        }
    }
}
