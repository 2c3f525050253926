/*
 * Offers the die faces as toggles, reports the chosen face through OnValueChanged, and lays out
 * and labels the faces for a set of bid options. Start ties toggle index i to face i+1. Show then
 * selects the previous bid's face, sets which toggles can be clicked, moves faces 2 and up between
 * two groups, and fills the minimum-count labels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DieValueUI : MonoBehaviour {

    private int currentValue;

	public event Action<int> OnValueChanged;

	public List<Toggle> diceToggle;

	public int CurrentValue { get { return currentValue; } }

	[SerializeField] private Transform groupMore;

	[SerializeField] private Transform groupExact;

	[SerializeField] private DieValueMinCount minCountPaco;

	[SerializeField] private DieValueMinCount minCountMore;

	[SerializeField] private DieValueMinCount minCountExact;

	void Start () {
        for (int i = 0; i < diceToggle.Count; i++) {
            // Copied per iteration so each listener keeps its own face; toggle index 0 maps to
            // face 1.
            int dieValue = i + 1;

            diceToggle[i].onValueChanged.AddListener ((bool isOn) => {
                // Turning a toggle off is ignored; only the toggle switched on updates
                // currentValue and raises the event.
                if (isOn) {
                    currentValue = dieValue;
                    if (OnValueChanged != null) {
                        OnValueChanged (dieValue);
                    }
                }
            });
        }
    }

    internal void Show (TorveLix.Perudo.Game.BidOptions bidOptions) {
        gameObject.SetActive (true);
        // Setting isOn does not notify listeners when the toggle is already on, so the value and
        // event are set explicitly below, making subscribers refresh on every Show.
        diceToggle[bidOptions.previousDiceValue-1].isOn = true;
        currentValue = bidOptions.previousDiceValue;
        OnValueChanged (bidOptions.previousDiceValue);

        if (bidOptions.canChangeDiceValue) {
            diceToggle.ForEach(dt => { dt.interactable = true;});
            // Face 1 stays clickable only when canPlayPaco allows it, overriding the loop above.
            diceToggle[0].interactable = bidOptions.canPlayPaco;
        } else {
            diceToggle.ForEach(dt => { dt.interactable = false;});
            // With the face locked, only the previous face remains clickable.
            diceToggle[bidOptions.previousDiceValue-1].interactable = true;
        }
		

        GroupDices (bidOptions);

        SetupMinCounts (bidOptions);
    }

    void GroupDices (TorveLix.Perudo.Game.BidOptions bidOptions) {
        // Starts at index 1, so the face 1 toggle is never moved. Example: previousDiceValue 3,
        // faces changeable and not first to bid, puts faces 2 and 3 in groupMore and 4 to 6 in
        // groupExact.
        for (int i = 1; i < diceToggle.Count; i++) {
            int dieValue = i + 1;

            bool isLockedFace = !bidOptions.canChangeDiceValue && dieValue == bidOptions.previousDiceValue;

			bool isNotAbovePrevious = dieValue <= bidOptions.previousDiceValue;

			if (isLockedFace || isNotAbovePrevious || bidOptions.firstToBid) {
                diceToggle[i].transform.SetParent (groupMore);
            } else {
                diceToggle[i].transform.SetParent (groupExact);
            }
            // Re-appending in face order keeps each group's toggles sorted by face.
            diceToggle[i].transform.SetAsLastSibling ();
        }
        // A group is hidden when it holds exactly one child.
        groupMore.gameObject.SetActive (groupMore.childCount!=1);
        groupExact.gameObject.SetActive (groupExact.childCount!=1);
    }

    void SetupMinCounts (TorveLix.Perudo.Game.BidOptions bidOptions) {

        if (bidOptions.canPlayPaco && bidOptions.canChangeDiceValue) {
            minCountPaco.gameObject.SetActive (true);
            minCountPaco.SetCount (bidOptions.minPacoDiceNumber, true);
        } else {
            minCountPaco.gameObject.SetActive (false);
        }

        // The first bid hides groupExact and shows a minimum of 1+, skipping the exact label.
        if (bidOptions.firstToBid) {
            groupExact.gameObject.SetActive (false);
            minCountMore.SetCount (1, true);
            return;
        }

        minCountMore.SetCount (bidOptions.minDiceNumber, true);


        if (!bidOptions.canChangeDiceValue) {
            groupExact.gameObject.SetActive (true);
            minCountExact.gameObject.SetActive (false);
        } else {

            minCountExact.gameObject.SetActive (true);

            // Example: with minDiceNumber 5 the exact label reads 4 when the previous face is 2 to
            // 5, and 5 when it is 1 or 6.
            if (bidOptions.previousDiceValue != 6 && bidOptions.previousDiceValue != 1) {
                minCountExact.SetCount (bidOptions.minDiceNumber - 1, false);
            } else {
                minCountExact.SetCount (bidOptions.minDiceNumber, false);
            }
        }
    }

    internal void Hide () {
        gameObject.SetActive (false);
    }

}
