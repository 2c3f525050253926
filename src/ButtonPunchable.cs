/*
 * Plays a scale punch on up to two RectTransforms when the Toggle or Button on this object fires,
 * then calls onClick. Navigation buttons share one static lock, so a click on any of them blocks
 * every navigation button. An optional CanvasGroup is also made non-interactable. Both are
 * released by the callback handed to DelayInvoke with 0.5f.
 */
using DG.Tweening;
using quarefen.tools;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ButtonPunchable : MonoBehaviour
{
    [Serializable]
    internal class PunchableElement
    {
        public RectTransform target;

        [SerializeField]
        [Range(0.0f, 2.0f)]
        private float duration = 0.3f;

        [SerializeField]
        [Range(-2.0f, 2.0f)]
        private float intensity = -0.05f;

        [SerializeField]
        [Range(0, 20)]
        private int vibrato = 10;

        [SerializeField]
        [Range(0, 2)]
        private float elasticity = 1;

        internal void Punch()
        {
            if (!target)
                return;

            // Completing any running tween first returns the scale to its rest value, so rapid
            // clicks start each punch from the same size rather than from mid-punch.
            target.DOKill(true);
            target.DOPunchScale(Vector3.one * intensity, duration, vibrato, elasticity);
        }
    }

    [SerializeField]
    private bool isNavigationButton;

    [SerializeField]
    private Button button = null;

    [SerializeField]
    internal PunchableElement punched;

    [SerializeField]
    private PunchableElement delayedContent;

    public Action onClick;

    [SerializeField]
    private CanvasGroup interactionGroup;

    /// <summary>
    /// Static, so one value is shared by every instance; only navigation buttons read or write it.
    /// </summary>
    private static bool navigationDisabled = false;

    private void OnEnable()
    {
        // Clearing the shared lock lets a newly enabled navigation button respond at once, even
        // while another button's lock is still pending.
        if (isNavigationButton)
        {
            navigationDisabled = false;
        }
    }

    private void Awake()
    {
        // A Toggle takes precedence; without one, the button field must be assigned, or reading
        // its onClick throws.
        Toggle toggle = this.GetComponent<Toggle>();
        if (toggle != null)
        {
            // onValueChanged fires on both check and uncheck, so every change punches; Click(bool)
            // drops the value.
            toggle.onValueChanged.AddListener(Click);
        }
        else
        {
            button.onClick.AddListener(Click);
        }
    }

    public void Punch()
    {
        punched.Punch();
        delayedContent.Punch();
    }

    private void Click(bool state)
    {
        Click();
    }

    private void Click()
    {
        if (isNavigationButton && navigationDisabled)
        {
            Debug.Log("THE BUTTON IS TEMPORARILY DISABLED");
            return;
        }
        Punch();
        onClick?.Invoke();

        // When onClick has left this component inactive or disabled, no lock is taken and no
        // release is scheduled.
        if (isActiveAndEnabled)
        {
            if (isNavigationButton)
            {
                navigationDisabled = true;
            }
            if (interactionGroup)
            {
                interactionGroup.interactable = false;
            }
            this.DelayInvoke(() =>
            {
                if (isNavigationButton)
                {
                    navigationDisabled = false;
                }
                if (interactionGroup)
                {
                    interactionGroup.interactable = true;
                }
            }, 0.5f);
        }
    }
}
