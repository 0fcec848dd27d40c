using System;
using System.Collections.Concurrent;
using NAudio.Wave;

namespace GarroTra.Core.Utility
{
    /// <summary>The PCM of one client, in order.</summary>
    public class AudioDataProcess
    {
        private readonly BlockingCollection<byte[]> _chunks = new BlockingCollection<byte[]>();
        private byte[] _current;
        private int _offset;
        private volatile bool _ended;

        internal void Add(byte[] pcm) => _chunks.Add(pcm);

        internal void End() => _ended = true;

        /// <summary>
        /// Copies queued PCM into the buffer. With none queued it waits up to 100 ms, then gives
        /// silence so playback goes on; after the session ended and the queue ran dry, 0.
        /// </summary>
        internal int Read(byte[] buffer, int offset, int count)
        {
            int read = 0;
            while (read < count)
            {
                if (_current == null || _offset == _current.Length)
                {
                    if (!_chunks.TryTake(out _current, read > 0 || _ended ? 0 : 100))
                    {
                        break;
                    }
                    _offset = 0;
                }
                int n = Math.Min(count - read, _current.Length - _offset);
                Buffer.BlockCopy(_current, _offset, buffer, offset + read, n);
                _offset += n;
                read += n;
            }
            if (read == 0 && !_ended)
            {
                Array.Clear(buffer, offset, count);
                return count;
            }
            return read;
        }
    }

    public class AudioDataManager
    {
        public static AudioDataManager Instance { get; } = new AudioDataManager();

        private readonly ConcurrentDictionary<string, AudioDataProcess> _processes = new ConcurrentDictionary<string, AudioDataProcess>();

        public object LockObject { get; } = new object();
        /// <summary>True while a client's sound plays (one at a time).</summary>
        public bool isAudioOn;

        /// <summary>The client's PCM queue; null when its sound does not play.</summary>
        public AudioDataProcess GetAudioDataProcess(string clientId) => _processes.TryGetValue(clientId, out var process) ? process : null;

        /// <summary>Opens a new PCM queue for the client and sets isAudioOn; false while a sound already plays.</summary>
        internal bool Start(string clientId)
        {
            lock (LockObject)
            {
                if (isAudioOn)
                {
                    return false;
                }
                isAudioOn = true;
                _processes[clientId] = new AudioDataProcess();
                return true;
            }
        }

        /// <summary>Ends the client's queue (its stream then ends) and lets the next sound play.</summary>
        internal void Remove(string clientId)
        {
            if (_processes.TryRemove(clientId, out var process))
            {
                process.End();
                lock (LockObject)
                {
                    isAudioOn = false;
                }
            }
        }
    }

    /// <summary>A WaveStream over a client's PCM queue.</summary>
    public class RawWaveStream : WaveStream
    {
        private readonly WaveFormat _waveFormat;
        private readonly AudioDataProcess _process;
        private long _position;

        public RawWaveStream(AudioDataProcess process, WaveFormat waveFormat)
        {
            _process = process;
            _waveFormat = waveFormat;
        }

        public override WaveFormat WaveFormat => _waveFormat;
        public override bool CanSeek => false;
        /// <summary>A live stream: the bytes given so far.</summary>
        public override long Length => _position;
        public override long Position { get => _position; set => throw new NotSupportedException(); }

        /// <summary>The client's PCM as it comes (silence while none is queued); 0 once its session ended.</summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = _process.Read(buffer, offset, count);
            _position += read;
            return read;
        }
    }
}
