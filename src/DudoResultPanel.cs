/*
 * Plays the result screen of a dudo call: a dark backdrop fades in, caller and rival panels appear
 * with the dice count and last bid, then the caller is animated as winning or losing and the rival
 * as the opposite. After duration seconds everything is hidden, and once the backdrop has faded
 * out the panel deactivates and runs the callback given to Show.
 */
using System;
using static TorveLix.Perudo.Game.RulesEngine;
using DG.Tweening;
using quarefen.tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TorveLix.Perudo.Game.UI;

public class DudoResultPanel : MonoBehaviour {

    [SerializeField] private Image backgroundImage;

    [SerializeField] private DudoResultPlayer callerPanel;

    [SerializeField] private DudoResultPlayer rivalPanel;

    [SerializeField] private DiceCountPanel diceCountPanel;

    [SerializeField] private LastBidUI lastBidPanel;

	private Action OnExit;

	[SerializeField] [Range(0f, 5f)] private float duration = 1f;

	private static int TITLE_HIDE = Animator.StringToHash("hide");

	public void Init () {
        gameObject.SetActive (false);
    }

    public void Show (DudoData dudoData, TorveLix.Perudo.Game.PlayerGraphicData caller, TorveLix.Perudo.Game.PlayerGraphicData rival, Action callback) {
        OnExit = callback;
        gameObject.SetActive (true);
        // Multiplying by zero makes every colour component zero, so the fade starts from alpha 0.
        backgroundImage.color = Color.black * 0;
        backgroundImage.DOFade (0.75f, callerPanel.slideDuration);
        callerPanel.Show (caller);
        rivalPanel.Show (rival);
        diceCountPanel.Show ();
        diceCountPanel.UpdateInfos (dudoData.diceCount, dudoData.diceValue);
        lastBidPanel.SetLastBid(dudoData.lastBidCount, dudoData.diceValue);
        MonobehaviourTools.DelayInvoke (this, () => {
            callerPanel.Animate (dudoData.dudoSuccess);
        }, callerPanel.slideDuration);
        MonobehaviourTools.DelayInvoke (this, () => {
            rivalPanel.Animate (!dudoData.dudoSuccess);
        }, rivalPanel.slideDuration);
        // duration is counted from Show, alongside the slide delays above, not after them.
        MonobehaviourTools.DelayInvoke (this, Hide, duration);
    }

    void Hide () {
        callerPanel.Hide ();
        rivalPanel.Hide ();
        // The callback runs only after this fade completes and the panel has been deactivated.
        backgroundImage.DOFade (0, callerPanel.slideDuration).SetDelay (callerPanel.slideDuration / 2).OnComplete (() => {
            gameObject.SetActive (false);
            if (OnExit != null) {
                OnExit ();
            }
        });
    }

}
