namespace GarroTra.ViewModel
{
    /// <summary>
    /// The drawing tools of the mirror window; Mouse is the pointer tool, which draws nothing.
    /// </summary>
    public enum ToolType
    {
        Mouse,
        Brush,
        Rect,
        Ellipse,
        Arrow,
        Line,
        Text,
        Eraser
    }

    /// <summary>Backs one text note on the drawing canvas.</summary>
    public class ArtboardTextViewModel : ViewModelBase
    {
        private string _tbxToolType;

        /// <summary>The tool in use when the pointer last entered the note.</summary>
        public string TbxToolType
        {
            get { return _tbxToolType; }
            set { SetProperty(ref _tbxToolType, value); }
        }
    }
}
