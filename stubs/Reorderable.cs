// Stand-in for the Reorderable inspector attribute of SubjectNerd.Utilities (not its code): an editor
// hint that draws a list as reorderable in the Unity inspector; it has no behaviour at run time.
using UnityEngine;

namespace SubjectNerd.Utilities
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class ReorderableAttribute : PropertyAttribute
    {
    }
}
