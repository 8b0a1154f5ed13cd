// Stand-in for the Unity engine: the attributes the game's scripts carry.
using System;

namespace UnityEngine {
    /// <summary>Instantiate copies fields with this attribute as well as public ones.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute {
    }

    /// <summary>AddComponent adds the required component first when the object lacks it.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent) {
            m_Type0 = requiredComponent;
        }
    }

    public abstract class PropertyAttribute : Attribute {
    }

    public sealed class RangeAttribute : PropertyAttribute {
        public RangeAttribute(float min, float max) {
        }
    }

    public sealed class TooltipAttribute : PropertyAttribute {
        public TooltipAttribute(string tooltip) {
        }
    }

    public sealed class ContextMenu : Attribute {
        public ContextMenu(string itemName) {
        }
    }

    public sealed class AddComponentMenu : Attribute {
        public AddComponentMenu(string menuName) {
        }
    }

    public sealed class CreateAssetMenuAttribute : Attribute {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }
}

namespace AOT {
    public class MonoPInvokeCallbackAttribute : Attribute {
        public MonoPInvokeCallbackAttribute(Type type) {
        }
    }
}
