using DG.Tweening;
using quarefen.tools.animation;
using System;
using UnityEngine;

namespace TorveLix.Perudo.Game.Graphics
{
    /// <summary>
    /// Moves a die into or out of the chest by reparenting it under the chest's animated die
    /// transform. Only one die can be in transit at a time, because eatenDice holds one reference.
    /// </summary>
    public class ChestGraphic : MonoBehaviour
    {
        private static int CHEST_EATDICE = Animator.StringToHash("EatDice");
        private static int CHEST_GIVEDICE = Animator.StringToHash("GiveDice");

        [SerializeField] private Animator chestAnim;
        [SerializeField] private Animator chestDiceAnim;
        [SerializeField] private AnimatorEventHandler chestAnimEventHandler;

        [SerializeField] public Transform dice;

        private DieGraphic eatenDice;
        private Transform eatenDiceParent;

        private Action onEatEnd;
        private Action onGiveEnd;

        private void Awake()
        {
            chestAnimEventHandler.SubscribeEndState(CHEST_EATDICE, OnEatEnd);
            chestAnimEventHandler.SubscribeEndState(CHEST_GIVEDICE, OnGiveEnd);

            // We don't want to see the rolling anim of the fake dice.
            dice.GetComponentInChildren<MeshRenderer>().enabled = false;
        }

        /// <summary>
        /// The callback runs when the EatDice animator state ends, after which the die is hidden.
        /// </summary>
        public void EatDice(DieGraphic dice, Action callback)
        {
            onEatEnd = callback;

            // We want to eat the dice that the player played ;)
            float angle_target = Vector3.SignedAngle(this.dice.position, dice.transform.position, Vector3.up);
            // Points the chest die toward the played die so the animation picks it up from the
            // player's side.
            chestDiceAnim.transform.rotation = Quaternion.AngleAxis(angle_target, Vector3.up);

            // Take control of the player's dice
            ParentToChestDice(dice);

            // We start the anim (Up + GoToMiddle)
            chestAnim.SetTrigger(CHEST_EATDICE);
            chestDiceAnim.SetTrigger(CHEST_EATDICE);

            // Rotate
            chestDiceAnim.transform.DORotate(Vector3.zero, 2f);

            // Move the dice to the center
            dice.transform.DOLocalMove(Vector3.zero, 1f);

            // Reset it's own rotation
            dice.transform.DOLocalRotate(Vector3.zero, 1f);

            // Reset it's own scale
            dice.transform.DOScale(Vector3.one, 1f);
        }

        /// <summary>
        /// The angle is measured toward the die's home slot, the player's dice parent plus its
        /// initial position, so the chest rotates to face where the die returns.
        /// </summary>
        public void GiveDice(PlayerGraphic player, DieGraphic dice, Action callback = null)
        {
            onGiveEnd = callback;

            // We want to give back to the player his dice
            Vector3 player_pos = player.DicesParent.position + dice.InitialPosition;
            float angle_target = Vector3.SignedAngle(this.dice.position, player_pos, Vector3.up);

            chestDiceAnim.transform.rotation = Quaternion.identity;

            // Take control of the player's dice
            ParentToChestDice(dice);

            // We reset the dice position
            dice.transform.localPosition = Vector3.zero;
            dice.transform.localRotation = Quaternion.identity;
            dice.transform.localScale = Vector3.one;

            // We start the anim (Up + THEN TO PLAYER)
            chestAnim.SetTrigger(CHEST_GIVEDICE);
            chestDiceAnim.SetTrigger(CHEST_GIVEDICE);

            // Rotate
            chestDiceAnim.transform.DORotate(Quaternion.AngleAxis(angle_target, Vector3.up).eulerAngles, 2f);
        }

        /// <summary>
        /// Reparents the die back before hiding it, so it ends up under its original parent for a
        /// later GiveDice.
        /// </summary>
        private void OnEatEnd()
        {
            UnparentToChestDice();

            // We hide the dice cause we arent using it anymore :)
            eatenDice.gameObject.SetActive(false);

            onEatEnd?.Invoke();
        }

        /// <summary>
        /// After reparenting, the die tweens back to its stored local transform, and the callback
        /// fires without waiting for that tween.
        /// </summary>
        private void OnGiveEnd()
        {
            UnparentToChestDice();

            // Put back the dice on player's position & rotation
            eatenDice.transform.DOLocalMove(eatenDice.InitialPosition, 1f);
            eatenDice.transform.DOLocalRotate(eatenDice.InitialRotation.eulerAngles, 1f);
            eatenDice.transform.DOScale(eatenDice.InitialScale, 1f);

            onGiveEnd?.Invoke();
        }

        /// <summary>
        /// Stores the current parent before reparenting. The die is forced active because an eaten
        /// die was hidden.
        /// </summary>
        private void ParentToChestDice(DieGraphic dice)
        {
            this.eatenDice = dice;
            this.eatenDice.gameObject.SetActive(true);
            this.eatenDiceParent = dice.transform.parent;
            this.eatenDice.transform.SetParent(this.dice);
        }

        private void UnparentToChestDice()
        {
            this.eatenDice.transform.SetParent(this.eatenDiceParent);
        }

    }
}
