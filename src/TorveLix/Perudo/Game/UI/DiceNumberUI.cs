/*
 * Holds the dice count of a bid, with plus and minus buttons, and keeps it valid for the face
 * chosen in DieValueUI. Face changes, both buttons and the CurrentNumber setter all go through
 * Refresh, which clamps the number and enables buttons from the bid options. lastDieValue lets a
 * switch to or from face 1 reset the count.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Game.UI {
    public class DiceNumberUI : MonoBehaviour {

        [SerializeField] private Button plusButton;

        [SerializeField] private Button minusButton;

        [SerializeField] private TextMeshProUGUI number;

		private int currentNumber;

		private int lastDieValue;

		private BidOptions bidOptions;

		private DieValueUI dieValueUI;

		public int CurrentNumber {
            get {
                return currentNumber;
            }

            set {
                currentNumber = value;
                Refresh (dieValueUI.CurrentValue);
            }
        }

        public void Init (DieValueUI dieValueUI) {
            this.dieValueUI = dieValueUI;
            this.dieValueUI.OnValueChanged += Refresh;

            plusButton.onClick.AddListener (() => {
                CurrentNumber++;
            });

            minusButton.onClick.AddListener (() => {
                CurrentNumber--;
            });

            Refresh (this.dieValueUI.CurrentValue);
        }

        void Refresh (int dieValue) {
            if (bidOptions == null) {
                number.text = CurrentNumber.ToString ();
                return;
            }
            if (dieValue == 1) {
                // Entering face 1 from another face, or sitting at or below minPacoDiceNumber,
                // resets to that minimum.
                if (currentNumber <= bidOptions.minPacoDiceNumber || lastDieValue != 1) {
                    currentNumber = bidOptions.minPacoDiceNumber;
                    minusButton.interactable = false;
                } else {
                    minusButton.interactable = true;
                }
                plusButton.interactable = currentNumber < bidOptions.maxDiceNumber;
            } else if (dieValue > bidOptions.previousDiceValue && bidOptions.previousDiceValue != 1 && !bidOptions.firstToBid) {
                currentNumber = bidOptions.minDiceNumber - 1;
                minusButton.interactable = false;
                plusButton.interactable = false;
            } else {
                // Going from that back to face 2, 3 is at or below 4, so the count becomes 4 with
                // minus off.
                if (currentNumber <= bidOptions.minDiceNumber || lastDieValue == 1) {
                    currentNumber = bidOptions.minDiceNumber;
                    minusButton.interactable = false;
                } else {
                    minusButton.interactable = true;
                }
                plusButton.interactable = currentNumber < bidOptions.maxDiceNumber;
            }
            lastDieValue = dieValue;
            number.text = CurrentNumber.ToString ();
        }

        internal void Show (BidOptions bidOptions) {
            this.bidOptions = bidOptions;
            lastDieValue = 0;
            // Show does not refresh; bidOptions must be set before DieValueUI.Show raises
            // OnValueChanged, or the text keeps its old value until the next change.
            currentNumber = 0;
            gameObject.SetActive (true);
        }

        internal void Hide () {
            gameObject.SetActive (false);
        }

    }

}
