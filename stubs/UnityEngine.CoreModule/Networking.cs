// Stand-in for Unity's UnityWebRequest, as the mods use it: to load an audio clip or a text from a local file (file://).
// The request is done when sent; the clip's channels, frequency and length come from the WAV or Ogg Vorbis
// file's headers.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN,
        OGGVORBIS,
        WAV
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        internal UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public string url { get; }

        public DownloadHandler downloadHandler { get; }

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public bool isNetworkError => result == Result.ConnectionError;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandlerBuffer());

        /// <summary>
        /// Reads the whole local file and sets result before returning, so the request is already
        /// finished when the operation comes back; in Unity the request runs over later frames and
        /// result stays InProgress until it completes.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            byte[] data = null;
            try
            {
                data = File.ReadAllBytes(new Uri(url).LocalPath);
                downloadHandler.Receive(Path.GetFileNameWithoutExtension(url), data);
                result = Result.Success;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidDataException)
            {
                result = data == null ? Result.ConnectionError : Result.DataProcessingError;
                error = e.Message;
            }
            return new UnityWebRequestAsyncOperation();
        }

        /// <summary>
        /// Does nothing here; in Unity, Dispose frees the native resources that the request holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public abstract class DownloadHandler
    {
        public string text { get; protected set; }

        internal abstract void Receive(string name, byte[] data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        internal override void Receive(string name, byte[] data) => text = Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly AudioType _audioType;
        private AudioClip _audioClip;

        internal DownloadHandlerAudioClip(AudioType audioType)
        {
            _audioType = audioType;
        }

        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler)._audioClip;

        internal override void Receive(string name, byte[] data)
        {
            string text = Encoding.ASCII.GetString(data);
            if (_audioType == AudioType.WAV && text.StartsWith("RIFF") && text.IndexOf("fmt ", StringComparison.Ordinal) is int fmt && fmt > 0
                && text.IndexOf("data", fmt, StringComparison.Ordinal) is int chunk && chunk > 0)
            {
                int channels = BitConverter.ToInt16(data, fmt + 10);
                int blockAlign = BitConverter.ToInt16(data, fmt + 20);
                _audioClip = AudioClip.Create(name, BitConverter.ToInt32(data, chunk + 4) / blockAlign, channels, BitConverter.ToInt32(data, fmt + 12), true);
            }
            else if (_audioType == AudioType.OGGVORBIS && text.IndexOf("\u0001vorbis", StringComparison.Ordinal) is int header && header > 0
                && text.LastIndexOf("OggS", StringComparison.Ordinal) is int lastPage && lastPage >= 0)
            {
                // The last page's granule position is the number of samples in the stream.
                _audioClip = AudioClip.Create(name, (int)BitConverter.ToInt64(data, lastPage + 6), data[header + 11], BitConverter.ToInt32(data, header + 12), true);
            }
            else
            {
                throw new InvalidDataException($"{name} is no {_audioType} file");
            }
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, new DownloadHandlerAudioClip(audioType));
    }
}
