// Stand-in for the Unity engine: SceneManager. The host registers each scene by name with the code that builds it.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();

        /// <summary>For the host: build builds the scene's objects, as Unity loads the scene file.</summary>
        public static void Register(string sceneName, Action build) {
            _scenes[sceneName] = build;
        }

        /// <summary>The scene's objects replace those of the current scene, except the DontDestroyOnLoad ones.</summary>
        public static void LoadScene(string sceneName) {
            Action build;
            if (!_scenes.TryGetValue(sceneName, out build)) {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject go in EngineLoop.Objects.ToArray()) {
                if (go.transform.parent == null && !go._asset && !go._dontDestroyOnLoad) EngineLoop.DestroyNow(go);
            }
            build();
        }
    }
}
