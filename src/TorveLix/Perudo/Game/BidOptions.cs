/*
 * Plain data for the bid limits and permissions that the rules engine passes to the bid UI.
 */
namespace TorveLix.Perudo.Game
{
	public class BidOptions
    {
		public int minDiceNumber;
		public int maxDiceNumber;
		public int minPacoDiceNumber;
		public int previousDiceValue;
		public bool canPlayPaco;
		public bool canChangeDiceValue;
		public bool firstToBid;
	}
}
