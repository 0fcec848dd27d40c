using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Model;
using GarroTra.Core.Utility;
using GarroTra.Utilities;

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

        private readonly Log _log = new Log(nameof(ScreenMirrorManager));
        /// <summary>Each session's connection by client id; null while the session is lost (delay-off).</summary>
        private readonly Dictionary<string, Stream> _sessions = new Dictionary<string, Stream>();

        public event ScreenMirrorActionHandler OnAction;

        /// <summary>Asks the phone to send its screen at this fraction of full size.</summary>
        public void Resize(double mirrorSizePercent, string clientId)
        {
            Stream stream;
            lock (_sessions)
            {
                _sessions.TryGetValue(clientId, out stream);
            }
            TrySend(stream, MirrorFrameType.Resize, JsonHelper.Serialize(new { mirror_size_percent = mirrorSizePercent }));
        }

        /// <summary>Ends every session (the user tells each phone so) and stops the mirror socket.</summary>
        public void Stop()
        {
            List<string> ids;
            lock (_sessions)
            {
                ids = _sessions.Keys.ToList();
            }
            foreach (var id in ids)
            {
                Stop(id, true);
            }
            MirrorSocketServer.Instance.Stop();
        }

        /// <summary>
        /// Ends the client's session and drops its frames and sound; its connection is closed, after an
        /// end frame that tells the phone when the user ended it.
        /// </summary>
        public void Stop(string clientId, bool isCloseByClick)
        {
            var stream = Take(clientId, null);
            if (isCloseByClick)
            {
                TrySend(stream, MirrorFrameType.End, null);
            }
            stream?.Close();
        }

        internal void Raise(string clientId, ActionTypes actionType, ScreenMirrrorBeginDataInfo dataInfo = null, AudioInfoEntity audioInfo = null)
        {
            OnAction?.Invoke(clientId, actionType, dataInfo, audioInfo);
        }

        /// <summary>
        /// Makes this connection the client's (closing an older one) and opens its frame queue; true
        /// when the client came back from a lost connection.
        /// </summary>
        internal bool Attach(string clientId, Stream stream)
        {
            Stream old;
            bool found;
            lock (_sessions)
            {
                found = _sessions.TryGetValue(clientId, out old);
                _sessions[clientId] = stream;
            }
            if (old != stream)
            {
                old?.Close();
            }
            ScreenMirrorDataManager.Instance.Open(clientId);
            return found && old == null;
        }

        /// <summary>Marks the client lost if this connection is still its own; true when it was.</summary>
        internal bool Lose(string clientId, Stream stream)
        {
            lock (_sessions)
            {
                if (!_sessions.TryGetValue(clientId, out var current) || current != stream)
                {
                    return false;
                }
                _sessions[clientId] = null;
                return true;
            }
        }

        /// <summary>Ends the session on the phone's end frame; true if this connection was the client's.</summary>
        internal bool End(string clientId, Stream stream) => Take(clientId, stream) != null;

        /// <summary>
        /// Removes the session (only if it runs on <paramref name="stream"/> when that is given) with its
        /// frame and sound queues, and returns its connection.
        /// </summary>
        private Stream Take(string clientId, Stream stream)
        {
            Stream current;
            lock (_sessions)
            {
                if (!_sessions.TryGetValue(clientId, out current) || (stream != null && current != stream))
                {
                    return null;
                }
                _sessions.Remove(clientId);
            }
            ScreenMirrorDataManager.Instance.Remove(clientId);
            AudioDataManager.Instance.Remove(clientId);
            return current;
        }

        private void TrySend(Stream stream, MirrorFrameType type, string json)
        {
            if (stream == null)
            {
                return;
            }
            try
            {
                MirrorFrame.Write(stream, type, json == null ? null : Encoding.UTF8.GetBytes(json));
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                _log.W($"send {type}: {ex.Message}");
            }
        }
    }

    /// <summary>The video frames of one client, in order.</summary>
    public class ScreenMirrorDataProcess
    {
        private readonly BlockingCollection<byte[]> _frames = new BlockingCollection<byte[]>();

        internal void Add(byte[] frame) => _frames.Add(frame);

        /// <summary>The next frame, waiting a little for one; null when none came.</summary>
        public byte[] Get() => _frames.TryTake(out var frame, 100) ? frame : null;
    }

    public class ScreenMirrorDataManager
    {
        public static ScreenMirrorDataManager Instance { get; } = new ScreenMirrorDataManager();

        private readonly ConcurrentDictionary<string, ScreenMirrorDataProcess> _processes = new ConcurrentDictionary<string, ScreenMirrorDataProcess>();

        /// <summary>The client's frame queue; null when it has no session.</summary>
        public ScreenMirrorDataProcess GetScreenMirrorDataProcess(string clientId) => _processes.TryGetValue(clientId, out var process) ? process : null;

        /// <summary>The client's queue, made on its first begin and kept across a reconnect.</summary>
        internal ScreenMirrorDataProcess Open(string clientId) => _processes.GetOrAdd(clientId, _ => new ScreenMirrorDataProcess());

        internal void Remove(string clientId) => _processes.TryRemove(clientId, out _);
    }
}
