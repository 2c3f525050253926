/*
 * Raises OnTouch for each pointer click on this UI Graphic; GameGraphicManager subscribes to it to
 * toggle the viewpoint's cup view.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;
using DG.Tweening;

namespace TorveLix.Perudo.Game.Graphics
{
    public class GameInputManager : Graphic, IPointerClickHandler
    {
        public event Action<PointerEventData> OnTouch;
        public void OnPointerClick(PointerEventData eventData)
        {
            OnTouch?.Invoke(eventData);
        }
    }
}
