// Stand-in for the Unity engine: WWW (real GET through HttpClient, file:// read from disk), Texture2D, AudioClip.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UnityEngine {
    public class WWW {
        private static readonly HttpClient Client = new HttpClient();
        private readonly Task _task;
        private byte[] _bytes = new byte[0];
        private string _error;

        public WWW(string url) {
            this.url = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
                ReadFile(url.Substring("file://".Length));
                _task = Task.CompletedTask;
            } else {
                _task = Task.Run(Get);
            }
        }

        private void ReadFile(string path) {
            // file:///C:/x on Windows; extra leading slashes elsewhere name the same file.
            path = Regex.IsMatch(path, "^/+[A-Za-z]:") ? path.TrimStart('/') : "/" + path.TrimStart('/');
            try {
                _bytes = File.ReadAllBytes(path);
            } catch (Exception e) {
                _error = "Couldn't open file " + path + ": " + e.Message;
            }
        }

        private async Task Get() {
            try {
                using (HttpResponseMessage response = await Client.GetAsync(url)) {
                    _bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            } catch (Exception e) {
                _error = e.Message;
            }
        }

        public string url { get; private set; }

        public bool isDone {
            get { return _task.IsCompleted; }
        }

        /// <summary>Null while loading and on success.</summary>
        public string error {
            get { return isDone ? _error : null; }
        }

        public byte[] bytes {
            get { return isDone ? _bytes : new byte[0]; }
        }

        public int bytesDownloaded {
            get { return bytes.Length; }
        }

        public string text {
            get { return new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF'); }
        }

        /// <summary>Nothing is drawn, so the image's pixels are not read.</summary>
        public Texture2D texture {
            get { return new Texture2D(0, 0); }
        }

        public Texture2D textureNonReadable {
            get { return texture; }
        }

        /// <summary>
        /// threeD is ignored in this stub, unlike Unity, where it chooses whether the clip is 3D;
        /// the clip takes the URL's file name and its length stays 0.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD) {
            return new AudioClip { name = Path.GetFileNameWithoutExtension(url) };
        }
    }

    public class Texture2D : Object {
        /// <summary>
        /// The width and height are ignored in this stub, unlike Unity, where Texture2D(width,
        /// height) makes a texture of that size.
        /// </summary>
        public Texture2D(int width, int height) {
        }
    }

    /// <summary>There is no sound device, so the sound file is not read.</summary>
    public class AudioClip : Object {
        /// <summary>Seconds; 0 for downloaded clips.</summary>
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }
}
