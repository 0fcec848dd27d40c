using System;

namespace GarroTra.CustomControl
{
    /// <summary>Which edges of the capture box the pointer holds; Middle holds none (moves it).</summary>
    [Flags]
    public enum RectPoint
    {
        Middle = 0,
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        LeftTop = Left | Top,
        RightTop = Right | Top,
        LeftBottom = Left | Bottom,
        RightBottom = Right | Bottom,
        LeftRight = Left | Right,
        TopBottom = Top | Bottom,
        LeftTopRight = Left | Top | Right,
        LeftTopBottom = Left | Top | Bottom
    }

    public delegate void ScreenBoxEventHander(object sender, params object[] args);
}
