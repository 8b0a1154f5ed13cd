// Stand-in for the Unity engine: ParticleSystem (nothing is drawn; it keeps whether it emits).
namespace UnityEngine {
    public class ParticleSystem : Component {
        public bool isPlaying { get; private set; }

        public void Play() {
            isPlaying = true;
        }

        public void Stop() {
            isPlaying = false;
        }
    }
}
