// Stand-in for Unity's rendering and animation components (not Unity's code), written from the game's
// callers: nothing is drawn; Sprite, Material, MeshRenderer, Camera, Canvas, CanvasGroup and Animator
// hold their values (an Animator keeps its bool and trigger parameters, read back by GetBool; no state
// machine runs, so no StateMachineBehaviour is ever called), and GUILayout draws no button, so none is
// ever pressed.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        [SerializeField] private Color m_Color = Color.white;

        public Material()
        {
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }
        /// <summary>A copy of the array; assign it back for a change to take effect.</summary>
        public Material[] materials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>Perspective projection onto a screen of Screen.width by Screen.height pixels; z is the depth.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = Mathf.Abs(local.z) * System.MathF.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * Screen.width / Screen.height;
            float x = halfWidth == 0f ? 0.5f : local.x / halfWidth * 0.5f + 0.5f;
            float y = halfHeight == 0f ? 0.5f : local.y / halfHeight * 0.5f + 0.5f;
            return new Vector3(x * Screen.width, y * Screen.height, local.z);
        }
    }

    public class Canvas : Behaviour
    {
        [SerializeField] private Camera m_Camera;

        public Camera worldCamera
        {
            get => m_Camera;
            set => m_Camera = value;
        }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    /// <summary>No state machine runs: the animator keeps the parameters it is given.</summary>
    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        private readonly Dictionary<int, bool> parameters = new Dictionary<int, bool>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set => m_Controller = value;
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name ?? "") hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(int id) => parameters.TryGetValue(id, out bool value) && value;
        public void SetTrigger(int id) => parameters[id] = true;
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    /// <summary>Immediate-mode GUI: nothing is drawn, so no button is ever pressed.</summary>
    public static class GUILayout
    {
        public static bool Button(string text) => false;
    }
}
