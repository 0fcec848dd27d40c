/*
 * A WPF view model for an annotation toolbar that keeps the selected tool, stroke size, color and
 * text size. It draws lines, rectangles, ellipses, arrows, ink settings and text boxes onto the
 * main window's InkCanvas. Groups of checkable bool properties act like radio buttons: checking
 * one records the choice in a public field and unchecks the rest of its group. The Draw methods
 * read startPoint, currentBrush and currentBrushThickness at call time, so the anchor and the
 * choices must be set before they run. Commands clear, undo, screenshot, toggle fullscreen or
 * close the toolbar, and most selections also report an event through UserDataCollection.
 */
using CalraRio.Core.Remote;
using Microsoft.Win32;
using GarroTra.Core.Remote;
using GarroTra.Service;
using GarroTra.Utility;
using GarroTra.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace GarroTra.ViewModel
{
    /// <summary>
    /// Holds both the toolbar state bound by the view and the drawing helpers that act on
    /// renderViewModel._win.mainCanvas.
    /// </summary>
    public class ArtboardToolViewModel : ViewModelBase
    {
        /// <summary>
        /// Last tool checked; unchecking a tool leaves it unchanged, so it only moves when another
        /// tool is checked.
        /// </summary>
        public ToolType currentTool;

        /// <summary>
        /// Backing fields for the tool group; at most one of these is meant to be true after any
        /// tool setter runs with true.
        /// </summary>
        private bool _isMouseChecked;
        private bool _isBrushChecked;
        private bool _isRectangleChecked;
        private bool _isEllipseChecked;
        private bool _isArrowChecked;
        private bool _isLineChecked;
        private bool _isTextChecked;
        private bool _isEraserChecked;
		private bool _isOpenChecked;

		/// <summary>
		/// Backing fields for the three stroke size options, kept mutually exclusive by their
		/// setters.
		/// </summary>
		private bool _isOneSizeChecked;
		private bool _isTwoSizeChecked;
		private bool _isThreeSizeChecked;

		/// <summary>
		/// Backing fields for the seven color options, kept mutually exclusive by their setters.
		/// </summary>
		private bool _isRedChecked;
		private bool _isOrangeChecked;
		private bool _isYellowChecked;
		private bool _isGreenChecked;
		private bool _isBlueChecked;
		private bool _isWhiteChecked;
		private bool _isBlackChecked;
		

		/// <summary>
		/// Backing field for IsPopOpen, which the drawing tools open and the mouse tool closes.
		/// </summary>
		private bool _isPopOpen;
		/// <summary>
		/// Backing field for IsBrushSizeSTP; the stroke tools set it true and the text tool sets it
		/// false.
		/// </summary>
		private bool _isBrushSizeSTP;


		/// <summary>
		/// Checking this selects the pointer tool, clears every drawing tool and closes the popup;
		/// setting it false only updates the field.
		/// </summary>
		public bool IsMouseChecked
		{
            get
            {
                return _isMouseChecked;
            }
            set
            {
                // The inequality guard stops the cross-setting below from recursing: once a setter
                // is false it returns at once when set false again.
                if (_isMouseChecked != value)
                {
                    _isMouseChecked = value;
                    OnPropertyChanged(nameof(IsMouseChecked));
                    if (value)
                    {
                        currentTool = ToolType.Mouse;
						// The chained assignment sets each other tool false in turn; each of those
						// setters just stores false and raises its notification without cascading
						// further.
						IsBrushChecked = IsRectangleChecked = IsEllipseChecked = IsArrowChecked = IsLineChecked = IsTextChecked = IsEraserChecked = false;
						IsPopOpen = false;

                        UserDataCollection.Instance.SendUserData(UserDataType.Toolbox, "draw_mouse");
                    }
                }
            }
        }
        /// <summary>
        /// Checking the pen selects ToolType.Brush, clears the other tools and opens the popup with
        /// the size section shown.
        /// </summary>
        public bool IsBrushChecked
		{
            get
            {
                return _isBrushChecked;
            }
            set
            {
                if (_isBrushChecked != value)
                {
                    _isBrushChecked = value;
                    OnPropertyChanged(nameof(IsBrushChecked));
                    if (value)
                    {
                        currentTool = ToolType.Brush;
						IsMouseChecked = IsRectangleChecked = IsEllipseChecked = IsArrowChecked = IsLineChecked = IsTextChecked = IsEraserChecked=false;
						// Shows the size options, since the pen uses currentBrushThickness.
						IsBrushSizeSTP = true;
						IsPopOpen = true;
                        UserDataCollection.Instance.SendUserData(UserDataType.Toolbox, "draw_pen");
					}
                }
            }
        }
        /// <summary>
        /// Same pattern as the pen: select the tool, clear the others, show sizes and open the
        /// popup, then report the choice.
        /// </summary>
        public bool IsRectangleChecked
		{
            get
            {
                return _isRectangleChecked;
            }
            set
            {
                if (_isRectangleChecked != value)
                {
                    _isRectangleChecked = value;
                    OnPropertyChanged(nameof(IsRectangleChecked));
                    if (value)
                    {
                        currentTool = ToolType.Rect;
						IsMouseChecked = IsBrushChecked = IsEllipseChecked = IsArrowChecked = IsLineChecked = IsTextChecked = IsEraserChecked=false;
						IsBrushSizeSTP = true;
						IsPopOpen = true;
                        UserDataCollection.Instance.SendUserData(UserDataType.Toolbox, "draw_rect");
                    }
                }
            }
        }
        public bool IsEllipseChecked
		{
            get
            {
                return _isEllipseChecked;
            }
            set
            {
                if (_isEllipseChecked != value)
                {
                    _isEllipseChecked = value;
                    OnPropertyChanged(nameof(IsEllipseChecked));
                    if (value)
                    {
                        currentTool = ToolType.Ellipse;
						IsMouseChecked = IsBrushChecked = IsRectangleChecked = IsArrowChecked = IsLineChecked = IsTextChecked = IsEraserChecked=false;
						IsBrushSizeSTP = true;
						IsPopOpen = true;
                        UserDataCollection.Instance.SendUserData(UserDataType.Toolbox, "draw_circle");
                    }
                }
            }
        }
        public bool IsArrowChecked
		{
            get
            {
                return _isArrowChecked;
            }
            set
            {
                if (_isArrowChecked != value)
                {
                    _isArrowChecked = value;
                    OnPropertyChanged(nameof(IsArrowChecked));
                    if (value)
                    {
                        currentTool = ToolType.Arrow;
						IsMouseChecked = IsBrushChecked = IsRectangleChecked = IsEllipseChecked = IsLineChecked = IsTextChecked = IsEraserChecked=false;
						IsBrushSizeSTP = true;
						IsPopOpen = true;
                        UserDataCollection.Instance.SendUserData(UserDataType.Toolbox, "draw_arrow");
                    }
                }
            }
        }
        public bool IsLineChecked
		{
            get
            {
                return _isLineChecked;
            }
            set
            {
                if (_isLineChecked != value)
                {
                    _isLineChecked = value;
                    OnPropertyChanged(nameof(IsLineChecked));
                    if (value)
                    {
                        currentTool = ToolType.Line;
						IsMouseChecked = IsBrushChecked = IsRectangleChecked = IsEllipseChecked = IsArrowChecked = IsTextChecked = IsEraserChecked=false;
						IsBrushSizeSTP = true;
						IsPopOpen = true;
                        UserDataCollection.Instance.SendUserData(UserDataType.Toolbox, "draw_line");
                    }
                }
            }
        }
        /// <summary>
        /// The text tool opens the popup but hides the size options, because text uses
        /// SelectTextSize instead of a stroke thickness.
        /// </summary>
        public bool IsTextChecked
        {
            get
            {
                return _isTextChecked;
            }
            set
            {
                if (_isTextChecked != value)
                {
                    _isTextChecked = value;
                    OnPropertyChanged(nameof(IsTextChecked));
                    if (value)
                    {
                        currentTool = ToolType.Text;
						IsMouseChecked = IsBrushChecked = IsRectangleChecked = IsEllipseChecked = IsArrowChecked = IsLineChecked  = IsEraserChecked=false;
						// False here hides the stroke size options for text.
						IsBrushSizeSTP = false;
						IsPopOpen = true;
                        UserDataCollection.Instance.SendUserData(UserDataType.Toolbox, "draw_text");
                    }
                }
            }
        }
        /// <summary>
        /// The eraser only switches the tool and clears the others; it neither touches the popup
        /// nor sends a usage event.
        /// </summary>
        public bool IsEraserChecked
        {
            get
            {
                return _isEraserChecked;
            }
            set
            {
                if (_isEraserChecked != value)
                {
                    _isEraserChecked = value;
                    OnPropertyChanged(nameof(IsEraserChecked));
                    if (value)
                    {
                        currentTool = ToolType.Eraser;
						IsMouseChecked = IsBrushChecked = IsRectangleChecked = IsEllipseChecked = IsArrowChecked = IsLineChecked = IsTextChecked = false;
					}
                }
            }
        }
       
        /// <summary>
        /// Any change of this flag, to true or to false, switches back to the pointer tool.
        /// </summary>
        public bool IsOpenChecked
		{
            get
            {
                return _isOpenChecked;
            }
            set
            {
                if (_isOpenChecked != value)
                {
                    _isOpenChecked = value;
                    OnPropertyChanged(nameof(IsOpenChecked));
                    // Runs whenever the value changes, so opening or closing both reset the tool
                    // to the mouse.
                    IsMouseChecked = true;
                }
            }
        }
        /// <summary>
        /// Choices for the text size list, from 12 to 36 in steps of 4; assigning it raises no
        /// change notification.
        /// </summary>
        public List<int> TextSize
		{
            get
            {
                return textSize;
            }
            set
            {
                textSize = value;
            }
        }
        /// <summary>
        /// Font size given to each new text box in MainCanvas_TextBox; it starts at 20 and the
        /// setter raises no notification.
        /// </summary>
        public int SelectTextSize
		{
            get
            {
                return selectTextSize;
            }
            set
            {
                selectTextSize = value;

            }
        }


        /// <summary>
        /// The three size options map to thickness 1, 2 and 3 and to Small, Middle and Large.
        /// </summary>
        public bool IsOneSizeChecked
		{
            get
            {
                return _isOneSizeChecked;
            }
            set
            {
                if (_isOneSizeChecked != value)
                {
                    _isOneSizeChecked = value;
                    OnPropertyChanged(nameof(IsOneSizeChecked));
                    if (value)
                    {
                        // Records the size both as the enum and as the pixel thickness that the
                        // Draw methods read.
                        brushSize = BrushSize.Small;//1
						currentBrushThickness = 1;//굵기
						IsTwoSizeChecked = IsThreeSizeChecked = false;
                    }
                }
            }
        }
        public bool IsTwoSizeChecked
		{
            get
            {
                return _isTwoSizeChecked;
            }
            set
            {
                if (_isTwoSizeChecked != value)
                {
                    _isTwoSizeChecked = value;
                    OnPropertyChanged(nameof(IsTwoSizeChecked));
                    if (value)
                    {
                        brushSize = BrushSize.Middle;//2
						currentBrushThickness = 2;//굵기
						IsOneSizeChecked = IsThreeSizeChecked = false;
                    }
                }
            }
        }
        public bool IsThreeSizeChecked
		{
            get
            {
                return _isThreeSizeChecked;
            }
            set
            {
                if (_isThreeSizeChecked != value)
                {
                    _isThreeSizeChecked = value;
                    OnPropertyChanged(nameof(IsThreeSizeChecked));
                    if (value)
                    {
                        brushSize = BrushSize.Large;//3
						currentBrushThickness = 3;//굵기
						IsOneSizeChecked = IsTwoSizeChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each color option converts a hex string into currentBrush and unchecks the other six
        /// colors.
        /// </summary>
        public bool IsRedChecked
		{
            get
            {
                return _isRedChecked;
            }
            set
            {
                if (_isRedChecked != value)
                {
                    _isRedChecked = value;
                    OnPropertyChanged(nameof(IsRedChecked));
                    if (value)
                    {
                        colorSet = ColorSet.Red;
                        // BrushConverter turns the hex string into a solid brush, which DrawBrush
                        // later turns back into a Color for ink.
                        currentBrush = (Brush)brushConverter.ConvertFromString("#FF0000");//컬러
                        IsOrangeChecked = IsYellowChecked = IsGreenChecked = IsBlueChecked = IsWhiteChecked = IsBlackChecked = false;
                    }
                }
            }
        }
        public bool IsOrangeChecked
		{
            get
            {
                return _isOrangeChecked;
            }
            set
            {
                if (_isOrangeChecked != value)
                {
                    _isOrangeChecked = value;
                    OnPropertyChanged(nameof(IsOrangeChecked));
                    if (value)
                    {
                        colorSet = ColorSet.Orange;
                        currentBrush = (Brush)brushConverter.ConvertFromString("#FF9900");
                        IsRedChecked = IsYellowChecked = IsGreenChecked = IsBlueChecked = IsWhiteChecked = IsBlackChecked = false;
                    }
                }
            }
        }
        public bool IsYellowChecked
		{
            get
            {
                return _isYellowChecked;
            }
            set
            {
                if (_isYellowChecked != value)
                {
                    _isYellowChecked = value;
                    OnPropertyChanged(nameof(IsYellowChecked));
                    if (value)
                    {
                        colorSet = ColorSet.Yellow;
                        currentBrush = (Brush)brushConverter.ConvertFromString("#FFCC00");
                        IsRedChecked = IsOrangeChecked = IsGreenChecked = IsBlueChecked = IsWhiteChecked = IsBlackChecked = false;
                    }
                }
            }
        }
        public bool IsGreenChecked
		{
            get
            {
                return _isGreenChecked;
            }
            set
            {
                if (_isGreenChecked != value)
                {
                    _isGreenChecked = value;
                    OnPropertyChanged(nameof(IsGreenChecked));
                    if (value)
                    {
                        colorSet = ColorSet.Green;
                        currentBrush = (Brush)brushConverter.ConvertFromString("#33CC00");
                        IsRedChecked = IsOrangeChecked = IsYellowChecked = IsBlueChecked = IsWhiteChecked = IsBlackChecked = false;
                    }
                }
            }
        }
        public bool IsBlueChecked
        {
            get
            {
                return _isBlueChecked;
            }
            set
            {
                if (_isBlueChecked != value)
                {
                    _isBlueChecked = value;
                    OnPropertyChanged(nameof(IsBlueChecked));
                    if (value)
                    {
                        colorSet = ColorSet.Blue;
                        currentBrush = (Brush)brushConverter.ConvertFromString("#0066FF");
                        IsRedChecked = IsOrangeChecked = IsYellowChecked = IsGreenChecked = IsWhiteChecked = IsBlackChecked = false;
                    }
                }
            }
        }
        public bool IsWhiteChecked
		{
            get
            {
                return _isWhiteChecked;
            }
            set
            {
                if (_isWhiteChecked != value)
                {
                    _isWhiteChecked = value;
                    OnPropertyChanged(nameof(IsWhiteChecked));
                    if (value)
                    {
                        colorSet = ColorSet.White;
                        currentBrush = (Brush)brushConverter.ConvertFromString("#FFFFFF");
                        IsRedChecked = IsOrangeChecked = IsYellowChecked = IsGreenChecked = IsBlueChecked = IsBlackChecked = false;
                    }
                }
            }
        }
        public bool IsBlackChecked
		{
            get
            {
                return _isBlackChecked;
            }
            set
            {
                if (_isBlackChecked != value)
                {
                    _isBlackChecked = value;
                    OnPropertyChanged(nameof(IsBlackChecked));
                    if (value)
                    {
                        colorSet = ColorSet.Black;
                        currentBrush = (Brush)brushConverter.ConvertFromString("#000000");
                        IsRedChecked = IsOrangeChecked = IsYellowChecked = IsGreenChecked = IsBlueChecked = IsWhiteChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Plain notifying property; the tool setters decide when it opens or closes.
        /// </summary>
        public bool IsPopOpen
		{
            get
            {
                return _isPopOpen;
            }
            set
            {
                if (_isPopOpen != value)
                {
                    _isPopOpen = value;
                    OnPropertyChanged(nameof(IsPopOpen));
                }
            }
        }
        /// <summary>
        /// Plain notifying property that the tool setters toggle to show or hide the size options.
        /// </summary>
        public bool IsBrushSizeSTP
		{
            get
            {
                return _isBrushSizeSTP;
            }
            set
            {
                if (_isBrushSizeSTP != value)
                {
                    _isBrushSizeSTP = value;
                    OnPropertyChanged(nameof(IsBrushSizeSTP));
                }
            }
        }
        /// <summary>
        /// Command that takes a string argument; the constructor leaves it unassigned, so it is
        /// null unless set from outside.
        /// </summary>
        public RelayCommand<string> RotateCommand { get; set; }//회전
		
        public RelayCommand CloseCommand { get; set; }
        public RelayCommand EraserCommand { get; set; }
        public RelayCommand ReverseCommand { get; set; }
        public RelayCommand ScreenshotCommand { get; set; }
        public RelayCommand FullscreenCommand { get; set; }

		//TextSize
		private List<int> textSize = new List<int>() { 12, 16, 20, 24, 28, 32, 36 };
		/// <summary>
		/// Default font size, one of the entries in textSize.
		/// </summary>
		private int selectTextSize = 20;


		//BrushSize
        
        public BrushSize brushSize = BrushSize.Large;//브러시 사이즈
        /// <summary>
        /// Starts as Black to match the initial currentBrush.
        /// </summary>
        public ColorSet colorSet = ColorSet.Black;
        /// <summary>
        /// One converter reused by every color setter.
        /// </summary>
        private BrushConverter brushConverter = new BrushConverter();
        /// <summary>
        /// Current stroke and text color, read by every Draw method and by new text boxes.
        /// </summary>
        public Brush currentBrush = Brushes.Black;//현재 브러시 색상
        /// <summary>
        /// Starts at 1 until a size option is checked.
        /// </summary>
        public int currentBrushThickness = 1;//브러시 굵기


        // Drawing
        public Point startPoint;
        /// <summary>
        /// One shared instance whose color and size DrawBrush overwrites before handing it to the
        /// canvas.
        /// </summary>
        private DrawingAttributes drawingAttributes = new DrawingAttributes();
        /// <summary>
        /// Undo history used by the reverse command and ReverseBtn_Clicked; each calls Undo(1).
        /// </summary>
        public UndoRedoProvider undoRedo = new UndoRedoProvider();//되돌리기    
        /// <summary>
        /// Latest shape added by DrawLine, DrawRect or DrawEllipse.
        /// </summary>
        public Shape currentShape;//그림 툴
        /// <summary>
        /// Every text box created by MainCanvas_TextBox is appended here and never removed in this
        /// class.
        /// </summary>
        public List<ArtboardText> artboardTexts = new List<ArtboardText>();
     
        /// <summary>
        /// Latest arrow stroke created by DrawArrowhead.
        /// </summary>
        public Stroke arrowheads;

    

        /// <summary>
        /// Toolbar view passed to the constructor.
        /// </summary>
        public ArtboardTool artboardTool;
        /// <summary>
        /// Gives access to the main window (_win) with its canvas, image and window state.
        /// </summary>
        private RenderViewModel renderViewModel;
        
        /// <summary>
        /// Size labels that match thickness 1, 2 and 3 in the size setters.
        /// </summary>
        public enum BrushSize
        {
            Small,
            Middle,
            Large
        }
        /// <summary>
        /// Names for the seven color options; each setter pairs one with a hex color.
        /// </summary>
        public enum ColorSet
        {
            Red,
            Orange,
            Yellow,
            Green,
            Blue,
            White,
            Black
        }

        /// <summary>
        /// Stores the window view model and toolbar view, then wires five of the six commands to
        /// their handlers.
        /// </summary>
        public ArtboardToolViewModel(RenderViewModel viewModel, ArtboardTool tool)
        {
            
            artboardTool = tool;
            renderViewModel = viewModel;
            EraserCommand = new RelayCommand(execEraser);
            ReverseCommand = new RelayCommand(execReverse);
            ScreenshotCommand = new RelayCommand(execScreenshot);
            FullscreenCommand = new RelayCommand(execFullscreen);
            CloseCommand = new RelayCommand(execClose);
            
        }
        /// <summary>
        /// Clears the whole canvas: shapes and text boxes in Children, then ink in Strokes.
        /// </summary>
        private void execEraser() // 전체 지우기
        {
            // Children holds the Shape and ArtboardText elements; the ink and arrows live in
            // Strokes, so both must be cleared.
            renderViewModel._win.mainCanvas.Children.Clear();
            renderViewModel._win.mainCanvas.Strokes.Clear();

            UserDataCollection.Instance.SendUserData(UserDataType.Toolbox, "clear");
        }
        /// <summary>
        /// Undoes one step through the undo provider.
        /// </summary>
        private void execReverse()//되돌리기
        {
            undoRedo.Undo(1);
        }
        /// <summary>
        /// Renders the background image and the canvas into one bitmap, then lets the user save it
        /// as JPEG, PNG or BMP.
        /// </summary>
        private void execScreenshot()//스크린샷
        {
            // Any failure here, whether rendering, the dialog or writing the file, is shown to
            // the user.
            try
            {
                // The event is sent before the dialog, so it is reported even when the user
                // cancels.
                UserDataCollection.Instance.SendUserData(UserDataType.Toolbox, "open_screenshot");

                SaveFileDialog sfd = new SaveFileDialog
                {
                    Filter = "JPGE Image (*.jpg)|*.jpg|PNG Image (*.png)|*.png|Bitmap files (*.bmp)|*.bmp"
                };

                // The bitmap size is the image grid's actual size rounded to whole pixels; a zero
                // size throws and ends up in the catch below.
                RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(Convert.ToInt32(renderViewModel._win.imgGrid.ActualWidth), Convert.ToInt32(renderViewModel._win.imgGrid.ActualHeight), 0, 0, PixelFormats.Default);
                // The image is drawn first so that the canvas rendered next lands on top of it.
                renderTargetBitmap.Render(renderViewModel._win.img);

                // The frame is collected here; the file is written with the encoder of the
                // extension the user chooses in the dialog.
                BmpBitmapEncoder bitmapEncoder = new BmpBitmapEncoder();

                // Adds the drawings over the already rendered image in the same bitmap.
                renderTargetBitmap.Render(renderViewModel._win.mainCanvas);
                // The BMP encoder only holds this frame; the encoder that saves it is picked after
                // the dialog.
                bitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

                sfd.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                // The default name carries a timestamp down to ten-thousandths of a second, so
                // repeated screenshots rarely collide.
                sfd.FileName = $"1001TVs-{DateTime.Now.ToString("yyyyMMdd-HHmmssffff")}";
                // Nothing is written unless the dialog returns true.
                if (sfd.ShowDialog(renderViewModel._win) == true)
                {
                    // Lower-casing lets ".PNG" and ".png" match the same way.
                    string extension = System.IO.Path.GetExtension(sfd.FileName).ToLower();
                    // ".png" picks PNG, ".jpg" picks JPEG and any other extension, ".jpeg" for
                    // instance, falls back to BMP.
                    BitmapEncoder encoder = extension == ".png" ? new PngBitmapEncoder() : extension == ".jpg" ? (BitmapEncoder)new JpegBitmapEncoder() : new BmpBitmapEncoder();
                    encoder.Frames.Add(bitmapEncoder.Frames[0]);
                    // FileMode.Create overwrites a file that already exists at that path.
                    using (FileStream fileStream = new FileStream(sfd.FileName, FileMode.Create, FileAccess.Write))
                    {
                        encoder.Save(fileStream);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown and nothing is rethrown.
                MessageBoxService.Instance.Show(ex.Message);
            }


         
        }
        /// <summary>
        /// Toggles the main window between normal and maximized and records the action twice,
        /// through analytics and the usage collector.
        /// </summary>
        private void execFullscreen()//전체화면
        {
            AnalyticsHelper.TrackSimpleEvent("MainWindow", "MaxWindow");
            // Any state other than Normal, including Minimized, goes to Normal in the else branch.
            if (renderViewModel._win.WindowState == WindowState.Normal)
            {
                renderViewModel._win.WindowState = WindowState.Maximized;
            }
            else
            {
                renderViewModel._win.WindowState = WindowState.Normal;
            }

            // Sent after either branch, so both maximize and restore report "full_screen".
            UserDataCollection.Instance.SendUserData(UserDataType.Toolbox, "full_screen");
           


		}
        /// <summary>
        /// Hides the toolbar and puts the window's artboard view model back on the pointer tool.
        /// </summary>
        private void execClose()//닫기
        {
            renderViewModel.IsOpenArtboardTool = false;
            // Goes through the window's view model reference rather than this instance.
            renderViewModel._win.artboardToolViewModel.IsMouseChecked = true;
        }

  

        //Drawing
        public void DrawArrowhead(MouseEventArgs e)
        {
            //화살표 그림
            arrowheads = CreateArrow(startPoint, e.GetPosition(renderViewModel._win.mainCanvas));
            renderViewModel._win.mainCanvas.Strokes.Add(arrowheads);
        }
        /// <summary>
        /// Builds a two-point stroke from point1 to point2 as a CustomArrow with fixed blue,
        /// 2-pixel, rectangle-tipped drawing attributes; the current color and size are not used.
        /// </summary>
        private CustomArrow CreateArrow(Point point1, Point point2)
        {
            //화살표 그림
            StylusPointCollection stylusPointCollection = new StylusPointCollection();
            stylusPointCollection.Add(new StylusPoint(point1.X, point1.Y));
            stylusPointCollection.Add(new StylusPoint(point2.X, point2.Y));
            // The points are copied into a new collection, and the view model is passed to the
            // arrow.
            return new CustomArrow(new StylusPointCollection(stylusPointCollection), this)
            {
                DrawingAttributes = new DrawingAttributes()
                {
                    FitToCurve = false,
                    Width = 2,
                    Height = 2,
                    Color = Colors.Blue,
                    StylusTip = StylusTip.Rectangle,
                    IsHighlighter = false,
                    IgnorePressure = true
                }
            };
        }

        /// <summary>
        /// Adds a round-capped line from startPoint to the cursor in the current color and
        /// thickness, and records it in currentShape.
        /// </summary>
        public void DrawLine(MouseEventArgs e)
        {
            //선 그림
            Line line = new Line();
            line.Stroke = currentBrush;
            line.StrokeThickness = currentBrushThickness;
            line.StrokeStartLineCap = PenLineCap.Round;
            line.StrokeEndLineCap = PenLineCap.Round;
            line.X1 = startPoint.X;
            line.Y1 = startPoint.Y;
            // Both ends use canvas coordinates, the same space as startPoint.
            line.X2 = e.GetPosition(renderViewModel._win.mainCanvas).X;
            line.Y2 = e.GetPosition(renderViewModel._win.mainCanvas).Y;
            renderViewModel._win.mainCanvas.Children.Add(line);
            currentShape = line;
        }
        /// <summary>
        /// Adds a rectangle spanning startPoint and the cursor in any drag direction, and records
        /// it in currentShape.
        /// </summary>
        public void DrawRect(MouseEventArgs e)
        {
            //사각형 그림
            Rectangle rect = new Rectangle();
            // Absolute differences keep the size positive; for start (100,50) and cursor (40,80),
            // width is 60 and height is 30.
            rect.Width = Math.Abs(startPoint.X - e.GetPosition(renderViewModel._win.mainCanvas).X);
            rect.Height = Math.Abs(startPoint.Y - e.GetPosition(renderViewModel._win.mainCanvas).Y);
			rect.Stroke = currentBrush;
			rect.StrokeThickness = currentBrushThickness;

			// A positive difference means a drag to the left, so the left edge moves back by the
			// width: in that example 100 - 60 = 40.
			if (startPoint.X - e.GetPosition(renderViewModel._win.mainCanvas).X > 0)
            {
                InkCanvas.SetLeft(rect, startPoint.X - rect.Width);
            }
            else
            {
                InkCanvas.SetLeft(rect, startPoint.X);
            }

            // With start Y 50 and cursor Y 80 the difference is -30, so the top stays at 50.
            if (startPoint.Y - e.GetPosition(renderViewModel._win.mainCanvas).Y > 0)
            {
                InkCanvas.SetTop(rect, startPoint.Y - rect.Height);
            }
            else
            {
                InkCanvas.SetTop(rect, startPoint.Y);

            }
            // Each call adds a new element; removing the previous preview is up to the caller,
            // which can use currentShape.
            renderViewModel._win.mainCanvas.Children.Add(rect);
            currentShape = rect;
        }
        /// <summary>
        /// Same placement rule as DrawRect, applied to the ellipse's bounding box and recorded in
        /// currentShape.
        /// </summary>
        public void DrawEllipse(MouseEventArgs e)
        {
            //원 그림
            Ellipse ellipse = new Ellipse();
            ellipse.Width = Math.Abs(startPoint.X - e.GetPosition(renderViewModel._win.mainCanvas).X);
            ellipse.Height = Math.Abs(startPoint.Y - e.GetPosition(renderViewModel._win.mainCanvas).Y);
            ellipse.Stroke = currentBrush;
            ellipse.StrokeThickness = currentBrushThickness;
            // A leftward drag puts the left edge at startPoint.X minus the width.
            if (startPoint.X - e.GetPosition(renderViewModel._win.mainCanvas).X > 0) 
            {
                InkCanvas.SetLeft(ellipse, startPoint.X - ellipse.Width);
            }
            else
            {
                InkCanvas.SetLeft(ellipse, startPoint.X);
            }

            if (startPoint.Y - e.GetPosition(renderViewModel._win.mainCanvas).Y > 0)
            {
                InkCanvas.SetTop(ellipse, startPoint.Y - ellipse.Height);
            }
            else
            {
                InkCanvas.SetTop(ellipse, startPoint.Y);

            }
            renderViewModel._win.mainCanvas.Children.Add(ellipse);
            currentShape = ellipse;
        }
        /// <summary>
        /// Draws nothing itself; it sets the canvas's default ink attributes so the next strokes
        /// use the current color and thickness, converting the brush's hex text (for example
        /// "#FFFF0000") back into a Color.
        /// </summary>
        public void DrawBrush(MouseEventArgs e)
        {
            //브러쉬 그림
            drawingAttributes.Color = (System.Windows.Media.Color)ColorConverter.ConvertFromString(currentBrush.ToString());
            drawingAttributes.Width = currentBrushThickness;
            drawingAttributes.Height = currentBrushThickness;
            renderViewModel._win.mainCanvas.DefaultDrawingAttributes = drawingAttributes;
        }
        /// <summary>
        /// Same single undo step as the reverse command, for direct calls.
        /// </summary>
        public void ReverseBtn_Clicked()
        {
            undoRedo.Undo(1);
        }

        /// <summary>
        /// Places a new text box at startPoint using the selected font size and color, and tracks
        /// it in artboardTexts.
        /// </summary>
        public void MainCanvas_TextBox(object sender, MouseButtonEventArgs e)
        {
            ArtboardText artboardText = new ArtboardText(this, renderViewModel);
            artboardText.artboardTextBox.FontSize = SelectTextSize;
            artboardText.artboardTextBox.Foreground = currentBrush;
            // Position is startPoint, so it must be set to the click position before this runs.
            InkCanvas.SetLeft(artboardText, startPoint.X);
            InkCanvas.SetTop(artboardText, startPoint.Y);

            renderViewModel._win.mainCanvas.Children.Add(artboardText);
            // Rotates by the negative of RotateAngle, for example -90 for an angle of 90.
            artboardText.LayoutTransform = new RotateTransform(-renderViewModel.RotateAngle, 0.5, 0.5);
            // Keeps a reference so the text boxes can be reached later.
            artboardTexts.Add(artboardText);
        }




    }

}
