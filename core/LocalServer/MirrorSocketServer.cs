/*
 * Listens on TCP and gives each accepted phone its own background thread, which reads MirrorFrame
 * frames and dispatches them. A begin frame registers the client with MultiWindowSettingManager
 * and ScreenMirrorManager. Video and audio frames go to that client's data processes, and an end
 * frame finishes the session. Open connections are kept in _clients so Stop can close them all. A
 * connection that drops after a begin but without an end frame is reported through
 * DelayOffStateChanged(id, true) when ScreenMirrorManager.Lose agrees, and a later begin whose
 * Attach returns true reports (id, false).
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarroTra.Core.Data;
using GarroTra.Core.Model;
using GarroTra.Core.Utility;
using GarroTra.Utilities;

namespace GarroTra.Core.LocalServer
{
    /// <summary>Accepts phones on TCP 6002 and reads their mirror frames.</summary>
    public class MirrorSocketServer
    {
        public const int DefaultPort = 6002;
        /// <summary>A connection with no frame (not even a heartbeat) for this long counts as lost.</summary>
        private const int ReceiveTimeoutMs = 10000;

        /// <summary>
        /// The shared instance listens on every interface on port 6002.
        /// </summary>
        public static MirrorSocketServer Instance { get; } = new MirrorSocketServer(IPAddress.Any, DefaultPort);

        private readonly Log _log = new Log(nameof(MirrorSocketServer));
        private readonly IPAddress _address;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;

        /// <summary>Listens on the address and port given; port 0 takes a free port, shown by Port once started.</summary>
        public MirrorSocketServer(IPAddress address, int port)
        {
            _address = address;
            // After Start this may be replaced by the port actually bound.
            Port = port;
        }

        public int Port { get; private set; }

        /// <summary>(isReady, clientId): false when a session ended.</summary>
        public event Action<bool, string> LocalSocketStatusChanged;
        /// <summary>(clientId, isAdd): true when a connection was lost without an end frame, false when it came back.</summary>
        public event Action<string, bool> DelayOffStateChanged;

        public void Start()
        {
            // Start does nothing while a listener is already running.
            if (_listener != null)
            {
                return;
            }
            var listener = new TcpListener(_address, Port);
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                // The program still starts with the port taken; phones cannot mirror until it is free.
                _log.E($"mirror socket on {Port}: {ex.Message}");
                // _listener stays null here, so a later Start tries to bind again.
                return;
            }
            // With port 0 the operating system picks the port, so it is read back from the bound
            // endpoint.
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _listener = listener;
            // The thread is a background thread, so it does not keep the process alive.
            new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "Mirror accept" }.Start();
        }

        /// <summary>Stops listening and closes every connection.</summary>
        public void Stop()
        {
            var listener = _listener;
            // The field is cleared first so that Start can run again. Stopping the listener makes
            // the blocked AcceptTcpClient throw, which ends AcceptLoop.
            _listener = null;
            listener?.Stop();
            lock (_clients)
            {
                // Closing each client makes its blocking read fail, so each Serve thread leaves
                // through its catch and finally.
                _clients.ForEach(c => c.Close());
                _clients.Clear();
            }
        }

        private void AcceptLoop(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "Mirror client" }.Start();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                _log.I("mirror socket stopped");
            }
        }

        /// <summary>Reads one phone's frames until its end frame, a close, or a bad frame.</summary>
        private void Serve(TcpClient client)
        {
            // clientId stays null until a usable begin frame arrives; until then the when guards
            // drop video and audio frames.
            string clientId = null;
            bool ended = false;
            NetworkStream stream = null;
            try
            {
                // When no frame arrives within 10 seconds, the read throws. The catch logs it, and
                // the connection is then treated as lost.
                client.ReceiveTimeout = ReceiveTimeoutMs;
                stream = client.GetStream();
                // The loop stops on an end frame, on a BlackList answer, on a clean close, or when
                // a bad frame or timeout throws.
                while (!ended && MirrorFrame.TryRead(stream, out var type, out var payload))
                {
                    switch (type)
                    {
                        case MirrorFrameType.Begin:
                            var request = JsonHelper.Deserialize<BeginRequest>(Encoding.UTF8.GetString(payload));
                            if (request.answer == nameof(ActionTypes.NeedPermission) || request.answer == nameof(ActionTypes.BlackList))
                            {
                                // BlackList ends the connection. NeedPermission keeps reading, so
                                // the same connection can still send a real begin. Neither sets
                                // clientId.
                                ended = request.answer == nameof(ActionTypes.BlackList);
                                ScreenMirrorManager.Instance.Raise(request.client_id, ended ? ActionTypes.BlackList : ActionTypes.NeedPermission);
                                break;
                            }
                            clientId = request.client_id;
                            MultiWindowSettingManager.Instance.SetTargetClient(clientId, request.client_info);
                            // Attach returning true means the client is back, which clears its
                            // delay-off state.
                            if (ScreenMirrorManager.Instance.Attach(clientId, stream))
                            {
                                DelayOffStateChanged?.Invoke(clientId, false);
                            }
                            ScreenMirrorManager.Instance.Raise(clientId, ActionTypes.Begin, request);
                            break;
                        case MirrorFrameType.Video when clientId != null:
                            // If the client has no data process, the frame is dropped.
                            ScreenMirrorDataManager.Instance.GetScreenMirrorDataProcess(clientId)?.Add(payload);
                            break;
                        case MirrorFrameType.AudioBegin when clientId != null:
                            var audioInfo = JsonHelper.Deserialize<AudioInfoEntity>(Encoding.UTF8.GetString(payload));
                            // AudioPlay is raised only when Start returns true for this client.
                            if (AudioDataManager.Instance.Start(clientId))
                            {
                                ScreenMirrorManager.Instance.Raise(clientId, ActionTypes.AudioPlay, null, audioInfo);
                            }
                            break;
                        case MirrorFrameType.Audio when clientId != null:
                            AudioDataManager.Instance.GetAudioDataProcess(clientId)?.Add(payload);
                            break;
                        case MirrorFrameType.End:
                            ended = true;
                            // The end events fire only when ScreenMirrorManager.End returns true
                            // for this client and stream.
                            if (clientId != null && ScreenMirrorManager.Instance.End(clientId, stream))
                            {
                                ScreenMirrorManager.Instance.Raise(clientId, ActionTypes.End);
                                LocalSocketStatusChanged?.Invoke(false, clientId);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.W($"mirror client {clientId}: {ex.Message}");
            }
            finally
            {
                // This cleanup runs however the loop ended.
                lock (_clients)
                {
                    _clients.Remove(client);
                }
                client.Close();
            }
            // For example, a phone that began and then went silent for 10 seconds reaches this
            // line with ended false, and it is reported lost if Lose returns true.
            if (!ended && clientId != null && ScreenMirrorManager.Instance.Lose(clientId, stream))
            {
                DelayOffStateChanged?.Invoke(clientId, true);
            }
        }

        /// <summary>
        /// A begin frame; "answer" set to NeedPermission or BlackList says the phone cannot mirror
        /// (no screen-capture permission, or an app this PC refuses) instead of beginning.
        /// </summary>
        private class BeginRequest : ScreenMirrorBeginRequest
        {
            /// <summary>
            /// This is null for an ordinary begin, which then starts mirroring.
            /// </summary>
            public string answer { get; set; }
        }
    }
}
