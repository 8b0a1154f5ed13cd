// Stand-in for the Unity engine: sprites, renderers, the camera and the animator (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>An image area; its bounds are in world units around the pivot.</summary>
    public class Sprite : Object {
        public Bounds bounds { get; private set; }
        /// <summary>The image area in pixels.</summary>
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
            Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
            Vector3 center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f);
            return new Sprite { bounds = new Bounds(center, size), rect = rect };
        }
    }

    public class Renderer : Behaviour {
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite;
        public Color color = Color.white;

        /// <summary>The sprite's bounds placed by the transform, in world space.</summary>
        public Bounds bounds {
            get {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 center = transform.TransformPoint(sprite.bounds.center);
                Vector3 corner = transform.TransformPoint(sprite.bounds.center + sprite.bounds.extents) - center;
                Bounds result = new Bounds(center, Vector3.zero);
                result.extents = new Vector3(Mathf.Abs(corner.x), Mathf.Abs(corner.y), Mathf.Abs(corner.z));
                return result;
            }
        }
    }

    public class Camera : Behaviour {
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        /// <summary>Orthographic: (0,0) is the view's lower left corner, (1,1) its upper right; z is the depth.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position) {
            Vector3 eye = transform.position;
            return new Vector3(eye.x + (position.x - 0.5f) * 2f * orthographicSize * aspect, eye.y + (position.y - 0.5f) * 2f * orthographicSize, eye.z + position.z);
        }
    }

    /// <summary>Keeps the parameters it is given.</summary>
    public class Animator : Behaviour {
        private readonly Dictionary<string, int> _integers = new Dictionary<string, int>();

        public void SetInteger(string name, int value) {
            _integers[name] = value;
        }
    }
}
