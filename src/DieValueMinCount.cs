/*
 * Writes a dice count into a text element, appending a plus sign when higher counts are also
 * allowed.
 */
using UnityEngine;
using TMPro;

public class DieValueMinCount : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI textElement;

    public void SetCount (int count, bool canBeHigher) {
        string text = count.ToString ();
        if (canBeHigher) {
            text += "+";
        }
        textElement.text = text;
    }
}
