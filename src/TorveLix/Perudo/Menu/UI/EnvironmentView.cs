/*
 * Shows the current table environment as a button image and steps to the next environment on each
 * click, reporting the new type to a callback.
 */
using System;
using TorveLix.Perudo.Commons;
using quarefen.VSS;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    public class EnvironmentView : View<PerudoEnvironment>
    {
        [SerializeField] private PerudoEnvironments environments = null;
        [SerializeField] private Button button = null;
        [SerializeField] private Image image = null;
        public Action<PerudoEnvironmentType> onEnvironmentChanged;

        public void Prepare(PerudoEnvironmentType initialEnvironment)
        {
            // This overload takes an environment type rather than View data and looks the type up
            // in environments.
            SetEnvironment(environments[initialEnvironment]);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
        
        public override void Show()
        {
            gameObject.SetActive(true);
        }

        public void Show(Action<PerudoEnvironmentType> onEnvironmentSelected)
        {
            Show();
            // Clearing the listeners first leaves exactly one click listener however often Show is
            // called, and the callback passed last is the one used.
            button.onClick.RemoveAllListeners();
            onEnvironmentChanged = onEnvironmentSelected;
            button.onClick.AddListener(ToggleEnvironment);
        }

        private void ToggleEnvironment()
        {
            // The next environment is chosen from the current one's type, and the callback
            // receives the type after the change.
            SetEnvironment(environments.GetNextOf(viewData.type));
            if(onEnvironmentChanged != null)
                onEnvironmentChanged(viewData.type);
        }

        void SetEnvironment(PerudoEnvironment env)
        {
            viewData = env;
            image.sprite = viewData.sprite;
        }
    }
}
