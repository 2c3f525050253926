// In-house framework: a serializable float range and the inspector attribute that bounds it.
using System;
using UnityEngine;

namespace quarefen.tools
{
    [Serializable]
    public struct RangeFloat
    {
        public float min;
        public float max;
    }

    /// <summary>Bounds a RangeFloat field in the editor.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinMaxRangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;

        public MinMaxRangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
