/*
 * Shows one die. Init swaps in a prefab for the die type, tints it to the player's colour and
 * caches the material in the slot its DieHidder names. Setting DieValue turns the inner die to a
 * fixed orientation per value and gives the holder a random yaw. Highlight scales the die by
 * whether it counts toward a bid. The last two methods swap the cached slot between
 * hiddenDiceMaterial and the original material, so Init must run first.
 */
using System;
using UnityEngine;
using DG.Tweening;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Game.Sound;

namespace TorveLix.Perudo.Game.Graphics
{
    public class DieGraphic : MonoBehaviour
    {
        /// <summary>
        /// Setting the value re-orients the graphic at once through ChangeGraphicValue; reading it
        /// returns the stored value.
        /// </summary>
        public int DieValue
        {
            get { return dieValue; }
            set
            {
                dieValue = value;
                ChangeGraphicValue();
            }
        }

        public Vector3 InitialPosition { get; private set; }
        public Quaternion InitialRotation { get; private set; }
        public Vector3 InitialScale { get; private set; }
        
        [SerializeField]
        private Material hiddenDiceMaterial = null;
        private Material originalSecondMat = null;
        private int originalMatId = 0;

        [SerializeField]
        private PerudoDices dices = null;
        [SerializeField]
        private GameObject die = null;
        [SerializeField, Range(1, 6)]
        private int dieValue = 1;
        [SerializeField]
        private Color darkDiceMatColor;
        [SerializeField]
        private Color darkDicePointsColor;
        [SerializeField, Range(0, 2)]
        private float chestDuration = 0.7f;

        internal void Init(PerudoColor color, PerudoDiceType diceType)
        {
            // Removes the existing die child, which on the first call is the serialized one,
            // before creating the new prefab, so repeated calls leave a single die.
            Destroy(die);
            // Parented with worldPositionStays false, so the prefab keeps its own local position,
            // rotation and scale under this holder.
            die = Instantiate(dices[diceType].diePrefab, transform, false);
            MaterialToColor mtc = die.GetComponent<MaterialToColor>();
            // Color the material as expected
            if (mtc)
            {
                mtc.MatToColor.color = color.color;
            }
            InitialPosition = transform.localPosition;
            // This is not the current rotation but a fresh random yaw between 0 and 180 degrees.
            InitialRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 180f), Vector3.up);
            InitialScale = transform.localScale;

            MeshRenderer dieMeshRenderer = die.GetComponent<MeshRenderer>();
            if (dieMeshRenderer != null)
            {
                Material[] mats = dieMeshRenderer.materials;
                // A prefab that has a MeshRenderer must also carry a DieHidder, because its index
                // is read without a null check.
                DieHidder dieHidder = die.GetComponent<DieHidder>();
                originalMatId = dieHidder.MaterialIndexToHide;
                originalSecondMat = mats[originalMatId];
            }
        }

        private void ChangeGraphicValue()
        {
            // The random yaw on the holder varies how the die rests; the inner die rotation below
            // decides which orientation is used.
            transform.localRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 180f), Vector3.up);
            // Values outside 1 to 6 match no case and leave the inner die's previous rotation in
            // place.
            switch (dieValue)
            {
                case 1:
                    //specific for ones
                    // Ones use a narrower yaw, from -25 to 25 degrees, which replaces the 0 to 180
                    // degree spin set above.
                    transform.localRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-25f, 25f), Vector3.up);
                    die.transform.localRotation = Quaternion.AngleAxis(-90, Vector3.up);
                    break;
                case 2:
                    die.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
                    break;
                case 3:
                    die.transform.localRotation = Quaternion.AngleAxis(-90, Vector3.right);
                    break;
                case 4:
                    die.transform.localRotation = Quaternion.AngleAxis(90, Vector3.right);
                    break;
                case 5:
                    die.transform.localRotation = Quaternion.AngleAxis(-90, Vector3.forward);
                    break;
                case 6:
                    die.transform.localRotation = Quaternion.AngleAxis(180, Vector3.forward);
                    break;
            }
        }

        internal void Show()
        {
            die.SetActive(true);
        }

        internal void Hide()
        {
            die.SetActive(false);
        }

        internal void Highlight(int dieValue, bool pacosAreJokers)
        {
            // && binds tighter than ||, so a die matches when it equals the bid value or shows 1
            // while ones are jokers. Example: on a bid of fours with jokers on, a 1 grows to 1.18
            // and a 3 shrinks to 0.8, both over half a second.
            if (dieValue == DieValue || DieValue == 1 && pacosAreJokers)
            {
                transform.DOScale(Vector3.one * 1.18f, .5f).SetEase(Ease.OutQuart);
            }
            else
            {
                transform.DOScale(Vector3.one * 0.8f, .5f).SetEase(Ease.OutQuart);
            }
        }

        internal void Colorize(int dieValue, bool pacosAreJokers)
        {
            if (dieValue == DieValue || DieValue == 1 && pacosAreJokers)
            {
                return;
            }
        }

        internal void UnHighlight()
        {
            // Snaps straight to unit scale, with no tween.
            transform.localScale = Vector3.one;
        }

        public void Obfuscate()
        {
            MeshRenderer dieMeshRenderer = die.GetComponent<MeshRenderer>();
            if (dieMeshRenderer != null)
            {
                // The array is a copy, so the changed slot only takes effect once it is assigned
                // back to the renderer below.
                Material[] mats = dieMeshRenderer.materials;
                mats[originalMatId] = hiddenDiceMaterial;
                dieMeshRenderer.materials = mats;
            }
        }

        public void UnObfuscate()
        {
            MeshRenderer dieMeshRenderer = die.GetComponent<MeshRenderer>();
            if (dieMeshRenderer != null)
            {
                Material[] mats = dieMeshRenderer.materials;
                mats[originalMatId] = originalSecondMat;
                dieMeshRenderer.materials = mats;
            }
        }
    }
}
