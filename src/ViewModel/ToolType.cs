namespace GarroTra.ViewModel
{
    /// <summary>
    /// The drawing tools of the mirror window. The pointer tool goes by three names in the code
    /// (Mouse, Widgets, None); they are one value.
    /// </summary>
    public enum ToolType
    {
        Mouse,
        Widgets = Mouse,
        None = Mouse,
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
