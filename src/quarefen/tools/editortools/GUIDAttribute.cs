// In-house framework: marks a string field that holds a generated unique id (the editor fills it).
using System;
using UnityEngine;

namespace quarefen.tools.editortools
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class GUIDAttribute : PropertyAttribute
    {
    }
}
