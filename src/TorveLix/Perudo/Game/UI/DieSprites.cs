/*
 * Asset of die face sprites read by face value from 1, so face 1 reads element 0.
 */
using UnityEngine;

namespace TorveLix.Perudo.Game.UI
{
	[CreateAssetMenu(menuName = "Perudo/Die Sprites")]
	public class DieSprites : ScriptableObject {
		public Sprite[] dieSprites;
		public Sprite this[int dieValue] {
			get {
				return dieSprites[dieValue-1];
			}
		}
	}
}
