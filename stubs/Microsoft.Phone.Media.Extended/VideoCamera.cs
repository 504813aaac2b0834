// Stand-in for the phone's camera. What the lens sees comes from the file that CAMERA_FRAMES names:
// one frame a line, "R G B" (0 to 255), 30 frames a second from StartRecording, over again at the
// end. Unset, or not recording, the lens sees black.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Microsoft.Phone
{
    public class VideoCamera
    {
        readonly int[] frames;
        DateTime start;
        long next;
        bool recording;

        public event EventHandler Initialized;

        public bool LampEnabled { get; set; }

        public VideoCamera()
        {
            string file = Environment.GetEnvironmentVariable("CAMERA_FRAMES");
            frames = string.IsNullOrEmpty(file) ? new[] { 0 } : File.ReadAllLines(file)
                .Where(line => line.Trim() != "")
                .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray())
                .Select(rgb => rgb[0] << 16 | rgb[1] << 8 | rgb[2])
                .ToArray();
        }

        public void StartRecording()
        {
            start = DateTime.UtcNow;
            next = 0;
            recording = true;
        }

        public void StopRecording()
        {
            recording = false;
        }

        public void Dispose()
        {
            recording = false;
        }

        // Waits until the next frame is due and fills every pixel with its colour.
        public void GetCurrentFrame(WriteableBitmap bitmap)
        {
            TimeSpan wait = start.AddSeconds(next / 30.0) - DateTime.UtcNow;
            if (wait > TimeSpan.Zero)
            {
                Thread.Sleep(wait);
            }
            Array.Fill(bitmap.Pixels, recording ? frames[next++ % frames.Length] : 0);
        }

        internal void Connect()
        {
            Task.Run(() => Initialized?.Invoke(this, EventArgs.Empty));
        }
    }

    public class CameraVisualizer : UIElement
    {
        public void SetSource(object source)
        {
            ((VideoCamera)source).Connect();
        }
    }
}
