/*
 * Scene singleton that creates popups from a template and shows or hides a loading overlay.
 */
using System;
using TorveLix.Perudo.Commons.UI;
using quarefen.statemachine;
using quarefen.VSS.defaults;
using UnityEngine;

public class UIUtils : MonoBehaviour
{
    private static UIUtils instance;
    [SerializeField] private PopupView popupTemplate;
    [SerializeField] private LoadingOverlay loadingOverlay;

    public Camera uiCamera;

    #region Stuff

    /// <summary>
    /// Finds the object once if Awake has not yet run. It returns null with a warning when none
    /// exists.
    /// </summary>
    public static UIUtils Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<UIUtils>();
                if (instance == null)
                    Kilogger.Warn("There is no UIUtils but a script is trying to access it");
            }

            return instance;
        }
    }

    /// <summary>
    /// Later copies remove their whole GameObject, so only the first instance stays.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
            instance = this;
        else if (instance != this)
            Destroy(gameObject);
    }
    #endregion

    public PopupView CreatePopup()
    {
        return Instantiate(popupTemplate);
    }

    /// <summary>
    /// The popup is prepared but not shown; the caller shows it.
    /// </summary>
    public PopupView CreatePopup(PopupViewData pvd)
    {
        PopupView pv = CreatePopup();
        pv.Prepare(pvd);
        return pv;
    }

    /// <summary>
    /// The overlay is prepared with the setup before it is shown.
    /// </summary>
    public void ShowLoadingOverlay(LoadingOverlaySetup setup)
    {
        loadingOverlay.Prepare(setup);
        loadingOverlay.Show();
    }

    /// <summary>
    /// The callback is passed straight to the overlay's Hide.
    /// </summary>
    public void HideLoadingOverlay(Action callback)
    {
        loadingOverlay.Hide(callback);
    }
}
