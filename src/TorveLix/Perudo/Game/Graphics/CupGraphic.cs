/*
 * Drives a player's cup. Init swaps in a coloured cup model, Reveal and ResetPosition move it with
 * DOTween, and Observe, Glance, Close and Shake set Animator parameters. The cupPos field holds
 * the last requested state, so asking for the current state again does nothing except run the
 * callback at once. Reveal and ResetPosition call DOKill first, so whichever of them runs last
 * controls the cup's tweens.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace TorveLix.Perudo.Game.Graphics
{
    public class CupGraphic : MonoBehaviour
    {
        private static int CUP_GLANCE = Animator.StringToHash("glance");
        private static int CUP_OBSERVE = Animator.StringToHash("observe");
        private static int CUP_SHAKE = Animator.StringToHash("shake");

        [SerializeField] private TorveLix.Perudo.Commons.PerudoCups cups;
        [SerializeField] private GameObject cup;
        [SerializeField] private Transform cupRevealPos;
        [SerializeField] private Transform cupUpPos;
        [SerializeField] private Animator anim;

        private enum CupPosition {
            Up, Down, Reveal, Observe, Glance, Shake
        }
        /// <summary>
        /// Last requested state, starting at Down. It is only compared before acting and is never
        /// read back from the Animator.
        /// </summary>
        private CupPosition cupPos = CupPosition.Down;

        private Action EndShakeCallback;

        [Header("Move")]
        [SerializeField, Range(0f, 2f)] private float moveDuration = 0.7f;
        [SerializeField, Range(0f, 2f)] private float revealDuration = 0.7f;

        public void Init(Commons.PerudoColor color, Commons.PerudoCupType cup)
        {
            // Destroy removes the old model only at the end of the frame, but the field points at
            // the new instance right away, so later calls act on the new model.
            Destroy(this.cup);
            // The prefab is chosen from cups by cup type and parented with worldPositionStays
            // false, so it keeps its prefab-local placement under this object.
            this.cup = Instantiate(cups[cup].cupPrefab, transform, false);
            this.cup.GetComponent<MaterialToColor>().MatToColor.color = color.color;
        }

        [ContextMenu("Reveal")]
        public void Reveal()
        { 
            // Overload without parameters for the Inspector context menu; it passes an empty
            // callback.
            Reveal(() => { });
        }

        public void Reveal(Action callback = null)
        {
            if (cupPos == CupPosition.Reveal)
            {
                callback?.Invoke();
                return;
            }

            cupPos = CupPosition.Reveal;

            cup.transform.DOKill();
            cup.transform.DOLocalMove(cupRevealPos.localPosition, revealDuration);
            // When the rotation tween completes, the cup's active state is flipped, so an active
            // cup is hidden. The callback runs then, not when Reveal returns.
            cup.transform.DOLocalRotate(cupRevealPos.localRotation.eulerAngles, revealDuration).OnComplete(() =>
            {
                cup.SetActive(!cup.activeInHierarchy);
                callback?.Invoke();
            });
        }

        [ContextMenu("Observe")]
        public void Observe(Action callback = null)
        {
            // The callback runs at once, before any animation plays. Going from Glance to Observe
            // leaves the glance bool set; only Close clears both.
            if (cupPos != CupPosition.Observe)
            {
                cupPos = CupPosition.Observe;
                anim.SetBool(CUP_OBSERVE, true);
            }

            callback?.Invoke();
        }

        [ContextMenu("Glance")]
        public void Glance(Action callback = null)
        {
            if (cupPos != CupPosition.Glance)
            {
                cupPos = CupPosition.Glance;
                anim.SetBool(CUP_GLANCE, true);
            }

            callback?.Invoke();
        }

        [ContextMenu("Close")]
        public void Close(Action callback = null)
        {
            // Close only clears the Animator bools. It does not move the cup back from Reveal or
            // show a hidden cup; ResetPosition does that.
            if (cupPos != CupPosition.Down)
            {
                cupPos = CupPosition.Down;
                anim.SetBool(CUP_OBSERVE, false);
                anim.SetBool(CUP_GLANCE, false);
            }

            callback?.Invoke();
        }

        [ContextMenu("Reset")]
        public void ResetPosition()
        {
            ResetPosition(() => { });
        }

        public void ResetPosition(Action callback)
        {
            // Runs even when the state is already Down: it shows the model and tweens it to local
            // origin and zero rotation over moveDuration.
            cupPos = CupPosition.Down;
            cup.SetActive(true);
            cup.transform.DOKill();
            cup.transform.DOLocalMove(Vector3.zero, moveDuration);
            cup.transform.DOLocalRotate(Vector3.zero, moveDuration).OnComplete(() =>
            {
                callback?.Invoke();
            });
        }

        public void Shake(Action callback)
        {
            if (cupPos == CupPosition.Shake)
            {
                callback?.Invoke();
                return;
            }

            // The callback is stored in EndShakeCallback and run by OnShakeEnd, which also sets
            // the state back to Down. A second Shake before that runs its own callback at once and
            // leaves the stored one in place.
            cupPos = CupPosition.Shake;

            EndShakeCallback = callback;
            anim.SetTrigger(CUP_SHAKE);
        }

        private void OnShakeEnd()
        {
            cupPos = CupPosition.Down;
            EndShakeCallback?.Invoke();
        }
    }
}
