// Plain stand-in for StoryRendererComponent, the native Direct3D Storyteller renderer (a WinRT component) that
// StoryRendererPage hands the story to. It draws and plays nothing: it keeps the clips it is given, and a playback
// lasts as long as their durations add up to, then reports that it has finished.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.UI.Xaml.Controls;

namespace StoryRendererComponent
{
    /// <summary>An overlay frame: 32-bit BGRA pixels, row by row.</summary>
    public sealed class Bitmap
    {
        public Bitmap(int[] pixels, int width, int height)
        {
            Pixels = pixels;
            Width = width;
            Height = height;
        }

        public int[] Pixels { get; }
        public int Width { get; }
        public int Height { get; }
    }

    public sealed class StoryRenderer
    {
        private readonly List<double> m_clipDurations = new List<double>();
        private CancellationTokenSource m_playback;

        /// <summary>Renders into the given panel.</summary>
        public StoryRenderer(SwapChainPanel panel)
        {
        }

        public event EventHandler<object> PlaybackFinished;

        /// <summary>Adds a clip: a photo or video file shown for the given time, with its overlay (or null).</summary>
        public void AddClip(string fileName, double durationInSeconds, Bitmap overlay)
        {
            m_clipDurations.Add(durationInSeconds);
        }

        /// <summary>Plays the clips from the start, over the audio track (or none).</summary>
        public async void Play(string audioTrackFileName)
        {
            Stop();
            var playback = m_playback = new CancellationTokenSource();
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(m_clipDurations.Sum()), playback.Token);
                PlaybackFinished?.Invoke(this, null);
            }
            catch (TaskCanceledException)
            {
            }
        }

        public void Stop()
        {
            m_playback?.Cancel();
        }
    }
}
