// Stand-in for the Unity engine: the legacy Animation component, its clips and their states (nothing is drawn).
namespace UnityEngine {
    /// <summary>A named clip of the given length in seconds.</summary>
    public class AnimationClip : Object {
        public float length;
    }

    public sealed class AnimationState {
        public AnimationClip clip;

        public float length {
            get { return clip.length; }
        }
    }

    /// <summary>Plays one of its clips (as listed in the inspector) at a time, on game time.</summary>
    public class Animation : Behaviour {
        public AnimationClip[] clips = new AnimationClip[0];

        private AnimationClip _playing;
        private float _end;

        /// <summary>The state of the clip with that name, or null.</summary>
        public AnimationState this[string name] {
            get {
                AnimationClip clip = Clip(name);
                return clip != null ? new AnimationState { clip = clip } : null;
            }
        }

        /// <summary>The clip playing now, or null once it has run its length.</summary>
        public AnimationClip playing {
            get { return _playing != null && Time.time < _end ? _playing : null; }
        }

        /// <summary>Starts the named clip from its beginning; false when there is no such clip.</summary>
        public bool Play(string animation) {
            AnimationClip clip = Clip(animation);
            if (clip == null) return false;
            _playing = clip;
            _end = Time.time + clip.length;
            return true;
        }

        private AnimationClip Clip(string name) {
            foreach (AnimationClip clip in clips) {
                if (clip != null && clip.name == name) return clip;
            }
            return null;
        }
    }
}
