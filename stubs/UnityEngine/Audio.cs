// Stand-in for the Unity engine: AudioSource (there is no sound device; playing is tracked in real time).
namespace UnityEngine {
    public class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        private bool _playing;
        private float _end;

        /// <summary>From Play until Stop, or until the clip has played through when not looping.</summary>
        public bool isPlaying {
            get { return _playing && (loop || Time.realtimeSinceStartup < _end); }
        }

        public void Play() {
            _playing = clip != null;
            if (_playing) _end = Time.realtimeSinceStartup + clip.length;
        }

        public void Stop() {
            _playing = false;
        }

        /// <summary>Mixes the clip over the source's sound: a voice of its own, as PlayClipAtPoint plays it, logged
        /// as nothing is heard.</summary>
        public void PlayOneShot(AudioClip clip) {
            if (clip != null) Debug.Log("Sound: " + clip.name);
            PlayClipAtPoint(clip, transform.position, volume);
        }

        /// <summary>Plays the clip from a temporary "One shot audio" object that goes when the clip ends.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            go.AddComponent<OneShotAudio>();
        }

        private sealed class OneShotAudio : MonoBehaviour {
            private void Update() {
                if (!GetComponent<AudioSource>().isPlaying) Destroy(gameObject);
            }
        }
    }
}
