// Stand-in for Plugin.SimpleAudioPlayer (no registry serves it here): the player reads the
// sound it is given and keeps its playing state, loop and volume, but makes no sound.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer : IDisposable
    {
        event EventHandler PlaybackEnded;
        bool IsPlaying { get; }
        bool Loop { get; set; }
        double Volume { get; set; }
        bool Load(Stream audioStream);
        void Play();
        void Pause();
        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new SimpleAudioPlayerImplementation();
    }

    class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        byte[] sound;

        // With no sound there is no end of playback to report.
        public event EventHandler PlaybackEnded { add { } remove { } }
        public bool IsPlaying { get; private set; }
        public bool Loop { get; set; }
        public double Volume { get; set; }

        public bool Load(Stream audioStream)
        {
            Stop();
            if (audioStream == null)
                return false;
            using (var copy = new MemoryStream())
            {
                audioStream.CopyTo(copy);
                sound = copy.ToArray();
            }
            return true;
        }

        public void Play() => IsPlaying = sound != null;

        public void Pause() => IsPlaying = false;
        public void Stop() => IsPlaying = false;

        public void Dispose()
        {
            Stop();
            sound = null;
        }
    }
}
