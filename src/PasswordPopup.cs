/*
 * Shows a password dialog and ties its three buttons to the caller's callbacks. Show can be called
 * again and again, and Hide only turns the object off, so the buttons keep their handlers.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PasswordPopup :MonoBehaviour
{
    [SerializeField]
    private TMP_InputField input;

    [SerializeField]
    private Button okButton;
    [SerializeField]
    private Button cancelButton;
    [SerializeField]
    private Button forgetButton;

    public void Show(Action<string> onOk, Action onForget, Action onCancel)
    {
        this.gameObject.SetActive(true);
            
        // Clearing first leaves one listener per button, so a second Show replaces the earlier
        // callbacks instead of firing both.
        okButton.onClick.RemoveAllListeners();
        okButton.onClick.AddListener(() =>
        {
            // input.text is read when OK is clicked, not when Show runs; a null callback makes the
            // button do nothing.
            if (onOk != null)
                onOk.Invoke(input.text);
        });
        
        forgetButton.onClick.RemoveAllListeners();
        forgetButton.onClick.AddListener(() =>
        {
            if (onForget != null)
                onForget.Invoke();
        });
        
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() =>
        {
            if (onCancel != null)
                onCancel.Invoke();
        });
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }
}
