using System;
using NAudio.Wave;

namespace GarroTra.Core.Utility
{
    /// <summary>The PCM of one client, in order.</summary>
    public class AudioDataProcess
    {
    }

    public class AudioDataManager
    {
        public static AudioDataManager Instance { get; } = new AudioDataManager();

        public object LockObject { get; } = new object();
        public bool isAudioOn;

        public AudioDataProcess GetAudioDataProcess(string clientId) => throw new NotImplementedException("Phone-to-PC mirroring: the phone's screen and sound play in a render window, with its tools");
    }

    /// <summary>A WaveStream over a client's PCM queue.</summary>
    public class RawWaveStream : WaveStream
    {
        private readonly WaveFormat _waveFormat;

        public RawWaveStream(AudioDataProcess process, WaveFormat waveFormat)
        {
            _waveFormat = waveFormat;
        }

        public override WaveFormat WaveFormat => _waveFormat;
        public override long Length => throw new NotImplementedException("Phone-to-PC mirroring: the phone's screen and sound play in a render window, with its tools");
        public override long Position { get => throw new NotImplementedException("Phone-to-PC mirroring: the phone's screen and sound play in a render window, with its tools"); set => throw new NotImplementedException("Phone-to-PC mirroring: the phone's screen and sound play in a render window, with its tools"); }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotImplementedException("Phone-to-PC mirroring: the phone's screen and sound play in a render window, with its tools");
    }
}
