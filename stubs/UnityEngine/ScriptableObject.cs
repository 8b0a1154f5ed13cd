// Stand-in for the Unity engine: ScriptableObject, a data asset (the scene code creates and fills it as Unity loads it).
namespace UnityEngine {
    public class ScriptableObject : Object {
    }
}
