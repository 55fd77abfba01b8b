// Stand-in for the Unity engine: inspector and editor attributes. They are markers only.
using System;

namespace UnityEngine
{
    /// <summary>Serializes a private field.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>Marker.</summary>
    public sealed class HideInInspector : Attribute
    {
    }

    /// <summary>Marker.</summary>
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    /// <summary>Marker.</summary>
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    /// <summary>Marker.</summary>
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    /// <summary>Marker.</summary>
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    /// <summary>Marker.</summary>
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }

    /// <summary>Marker.</summary>
    public sealed class SelectionBaseAttribute : Attribute
    {
    }

    /// <summary>Marker.</summary>
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    /// <summary>Marker.</summary>
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }

    /// <summary>Marker: the host adds required components itself.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }
}
