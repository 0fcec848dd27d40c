using System;
using GarroTra.Core.Model;

namespace GarroTra.Core.Data
{
    public enum ActionTypes
    {
        Begin,
        End,
        NeedPermission,
        BlackList,
        AudioPlay
    }

    public delegate void ScreenMirrorActionHandler(string clientId, ActionTypes actionType, ScreenMirrrorBeginDataInfo dataInfo = null, AudioInfoEntity audioInfo = null);

    /// <summary>The phone-to-PC sessions: raises their actions and ends or resizes them.</summary>
    public class ScreenMirrorManager
    {
        public static ScreenMirrorManager Instance { get; } = new ScreenMirrorManager();

        public event ScreenMirrorActionHandler OnAction;

        public void Resize(double mirrorSizePercent, string clientId) => throw new NotImplementedException("Phone-to-PC mirroring: the phone's screen and sound play in a render window, with its tools");
        public void Stop() => throw new NotImplementedException("Phone-to-PC mirroring: the phone's screen and sound play in a render window, with its tools");
        public void Stop(string clientId, bool isCloseByClick) => throw new NotImplementedException("Phone-to-PC mirroring: the phone's screen and sound play in a render window, with its tools");
    }

    /// <summary>The video frames of one client, in order.</summary>
    public class ScreenMirrorDataProcess
    {
        /// <summary>The next frame, waiting a little for one; null when none came.</summary>
        public byte[] Get() => throw new NotImplementedException("Phone-to-PC mirroring: the phone's screen and sound play in a render window, with its tools");
    }

    public class ScreenMirrorDataManager
    {
        public static ScreenMirrorDataManager Instance { get; } = new ScreenMirrorDataManager();

        public ScreenMirrorDataProcess GetScreenMirrorDataProcess(string clientId) => throw new NotImplementedException("Phone-to-PC mirroring: the phone's screen and sound play in a render window, with its tools");
    }
}
