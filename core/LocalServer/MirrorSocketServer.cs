using System;

namespace GarroTra.Core.LocalServer
{
    /// <summary>Accepts phones on TCP 6002 and reads their mirror frames.</summary>
    public class MirrorSocketServer
    {
        public const int DefaultPort = 6002;

        public static MirrorSocketServer Instance { get; } = new MirrorSocketServer();

        /// <summary>(isReady, clientId): false when a session ended.</summary>
        public event Action<bool, string> LocalSocketStatusChanged;
        /// <summary>(clientId, isAdd): true when a connection was lost without an end frame, false when it came back.</summary>
        public event Action<string, bool> DelayOffStateChanged;

        public void Start() => throw new NotImplementedException("Phone-to-PC mirroring: the phone's screen and sound play in a render window, with its tools");
        public void Stop() => throw new NotImplementedException("Phone-to-PC mirroring: the phone's screen and sound play in a render window, with its tools");
    }
}
