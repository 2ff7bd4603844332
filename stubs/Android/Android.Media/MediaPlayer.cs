// Plain stand-in of the Android API (Android.Media.MediaPlayer and AudioManager) for this build.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Android.OS;

namespace Android.Media
{
    public class AudioManager : Java.Lang.Object
    {
        public const string ActionAudioBecomingNoisy = "android.media.AUDIO_BECOMING_NOISY";
    }

    public enum MediaError
    {
        Unknown = 1,
        Io = -1004,
        Unsupported = -1010,
    }

    /// <summary>The device, silent: a WAV source's header gives the duration, the position runs with the clock while started; events come on the main looper.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        enum State { Idle, Initialized, Preparing, Prepared, Started, Paused, Completed, Error, End }

        readonly object gate = new object();
        readonly Stopwatch clock = new Stopwatch();
        State state;
        string source;
        long offset, length;
        int duration = -1;
        long basePosition;
        int generation;

        public event EventHandler Prepared;
        public event EventHandler Completion;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<BufferingUpdateEventArgs> BufferingUpdate;

        public bool IsPlaying
        {
            get { lock (gate) return state == State.Started; }
        }

        /// <summary>Milliseconds; -1 until prepared.</summary>
        public int Duration
        {
            get { lock (gate) return duration; }
        }

        public int CurrentPosition
        {
            get { lock (gate) return (int)Math.Min(basePosition + clock.ElapsedMilliseconds, Math.Max(duration, 0)); }
        }

        public void SetDataSource(string path) => SetSource(path, 0, -1);

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => SetSource(fd.Path, offset, length);

        void SetSource(string path, long offset, long length)
        {
            lock (gate)
            {
                // A call outside Idle throws InvalidOperationException in this stub, where Android
                // raises IllegalStateException.
                if (state != State.Idle)
                    throw new InvalidOperationException("setDataSource in state " + state);
                (source, this.offset, this.length, state) = (path, offset, length, State.Initialized);
            }
        }

        /// <summary>Blocks until the source is read; throws IOException when it cannot be opened or is no WAV file.</summary>
        public void Prepare()
        {
            BeginPrepare();
            try
            {
                var d = ReadDuration();
                lock (gate)
                    (duration, state) = (d, State.Prepared);
            }
            catch (Exception ex)
            {
                lock (gate)
                    state = State.Error;
                throw ex as IOException ?? new IOException(ex.Message, ex);
            }
        }

        /// <summary>Prepared follows (with BufferingUpdate 100 for a URL), or Error with extra Io (cannot open) or Unsupported.</summary>
        public void PrepareAsync()
        {
            int gen = BeginPrepare();
            Task.Run(() =>
            {
                int d = -1;
                MediaError extra = 0;
                try
                {
                    d = ReadDuration();
                }
                catch (Exception ex)
                {
                    extra = ex is WebException || ex is FileNotFoundException || ex is DirectoryNotFoundException || ex is UnauthorizedAccessException
                        ? MediaError.Io : MediaError.Unsupported;
                }
                Looper.MainLooper.Post(() =>
                {
                    lock (gate)
                    {
                        if (gen != generation)
                            return;
                        (duration, state) = (d, extra == 0 ? State.Prepared : State.Error);
                    }
                    if (extra != 0)
                        RaiseError((int)extra);
                    else
                    {
                        Prepared?.Invoke(this, EventArgs.Empty);
                        if (IsUrl(out _))
                            BufferingUpdate?.Invoke(this, new BufferingUpdateEventArgs(100));
                    }
                });
            });
        }

        /// <summary>From Prepared, Paused or Completed (from the start if at the end); in another state Error (-38) follows.</summary>
        public void Start()
        {
            lock (gate)
            {
                if (state != State.Prepared && state != State.Paused && state != State.Completed)
                {
                    if (state != State.Started)
                        Looper.MainLooper.Post(() => RaiseError(-38));
                    return;
                }
                if (basePosition >= duration)
                    basePosition = 0;
                state = State.Started;
                Run();
            }
        }

        public void Pause()
        {
            lock (gate)
            {
                if (state == State.Started)
                    Hold(State.Paused);
            }
        }

        /// <summary>
        /// No seek-complete event follows in this stub, unlike Android, which notifies its
        /// seek-complete listener after each seek.
        /// </summary>
        public void SeekTo(int msec)
        {
            lock (gate)
            {
                if (duration < 0)
                    return;
                basePosition = Math.Clamp(msec, 0, duration);
                if (state == State.Started)
                    Run();
                else
                    clock.Reset();
            }
        }

        public void Reset() => Clear(State.Idle);

        public void Release() => Clear(State.End);

        void Clear(State next)
        {
            lock (gate)
            {
                Hold(next);
                (basePosition, duration, source) = (0, -1, null);
            }
        }

        int BeginPrepare()
        {
            lock (gate)
            {
                if (state != State.Initialized)
                    throw new InvalidOperationException("prepare in state " + state);
                state = State.Preparing;
                return generation;
            }
        }

        /// <summary>Under the gate: runs the clock from basePosition and times the completion.</summary>
        void Run()
        {
            clock.Restart();
            int gen = ++generation;
            Looper.MainLooper.PostDelayed(() =>
            {
                lock (gate)
                {
                    if (gen != generation)
                        return;
                    Hold(State.Completed);
                }
                Completion?.Invoke(this, EventArgs.Empty);
            }, duration - basePosition);
        }

        /// <summary>Under the gate: stops the clock keeping the position, and voids pending callbacks.</summary>
        void Hold(State next)
        {
            basePosition = Math.Min(basePosition + clock.ElapsedMilliseconds, Math.Max(duration, 0));
            clock.Reset();
            generation++;
            state = next;
        }

        void RaiseError(int extra) => Error?.Invoke(this, new ErrorEventArgs(MediaError.Unknown, extra));

        bool IsUrl(out Uri uri) => Uri.TryCreate(source, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https");

        /// <summary>
        /// Only WAV sources give a duration in this stub; any other format fails as unsupported,
        /// while Android decodes common formats such as MP3.
        /// </summary>
        int ReadDuration()
        {
            if (IsUrl(out var uri))
            {
                using (var response = WebRequest.Create(uri).GetResponse())
                using (var stream = response.GetResponseStream())
                    return WavDuration(stream, response.ContentLength);
            }
            using (var file = File.OpenRead(source.StartsWith("file:") ? new Uri(source).LocalPath : source))
            {
                file.Seek(offset, SeekOrigin.Begin);
                return WavDuration(file, length >= 0 ? length : file.Length - offset);
            }
        }

        /// <summary>Walks the RIFF chunks: fmt gives the byte rate, data (cut to what the source holds) the length.</summary>
        internal static int WavDuration(System.IO.Stream stream, long available)
        {
            var head = new byte[12];
            stream.ReadExactly(head);
            if (Encoding.ASCII.GetString(head, 0, 4) != "RIFF" || Encoding.ASCII.GetString(head, 8, 4) != "WAVE")
                throw new InvalidDataException("Not a WAV file.");
            long read = 12;
            int byteRate = 0;
            var chunk = new byte[8];
            while (true)
            {
                stream.ReadExactly(chunk);
                read += 8;
                long size = BitConverter.ToUInt32(chunk, 4);
                if (Encoding.ASCII.GetString(chunk, 0, 4) == "data")
                {
                    if (byteRate <= 0)
                        throw new InvalidDataException("No fmt chunk before the data.");
                    return (int)((available > 0 ? Math.Min(size, available - read) : size) * 1000 / byteRate);
                }
                var body = new byte[size + (size & 1)];
                stream.ReadExactly(body);
                read += body.Length;
                if (Encoding.ASCII.GetString(chunk, 0, 4) == "fmt ")
                    byteRate = BitConverter.ToInt32(body, 8);
            }
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(MediaError what, int extra)
            {
                (What, Extra) = (what, extra);
            }

            public MediaError What { get; }
            public int Extra { get; }
        }

        public class BufferingUpdateEventArgs : EventArgs
        {
            public BufferingUpdateEventArgs(int percent)
            {
                Percent = percent;
            }

            public int Percent { get; }
        }
    }
}
