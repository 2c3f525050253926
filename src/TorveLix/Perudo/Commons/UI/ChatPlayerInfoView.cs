/*
 * Shows one lobby player's name, rank, games and score in a panel that slides up, with buttons to
 * add or remove the player as buddy or ignored. The view follows the player's buddy and ignore
 * events so the buttons match changes made elsewhere, and Prepare moves that subscription from the
 * previous player to the new one. Each action hides the panel first, then calls PlayersService
 * with the player's globalId. ChatPlayerInfoVD is a separate holder whose Relation setter raises
 * OnRelationChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using quarefen.VSS;
using TMPro;
using TorveLix.Perudo.PerudoServices;

namespace TorveLix.Perudo.Commons.UI
{
	public class ChatPlayerInfoVD
	{
		public string playerName;

		PlayerRelation relation;

		public event System.Action OnRelationChanged;

		public PlayerRelation Relation { get{
			return relation;
		} 
			set{
				relation = value;
				// Raised on every set, even when the value is unchanged.
				if (OnRelationChanged != null) OnRelationChanged();
			} 
		}
	}

	public class ChatPlayerInfoView : View<LobbyPlayer>
	{
		[SerializeField]
		SlideablePanel panel;

		[SerializeField]
		Button closeButton;

		[SerializeField]
		TextMeshProUGUI playerName;
		[SerializeField]
		TextMeshProUGUI playerRank;
		[SerializeField]
		TextMeshProUGUI playerGames;
		[SerializeField]
		TextMeshProUGUI playerScore;

		[SerializeField]
		Button addIgnoreButton;
		[SerializeField]
		Button addBuddyButton;

		[SerializeField]
		Button removeIgnoreButton;
		[SerializeField]
		Button removeBuddyButton;

		public event System.Action<int> OnClick;

		void Awake()
		{
			closeButton.onClick.AddListener(() => {
				Hide();
			});
			addBuddyButton.onClick.AddListener(() => {
				Hide();
				AddToBuddies();
			});
			removeBuddyButton.onClick.AddListener(() => {
				Hide();
				RemoveFromBuddies();
			});
			addIgnoreButton.onClick.AddListener(() => {
				Hide();
				AddToIgnores();
			});
			removeIgnoreButton.onClick.AddListener(() => {
				Hide();
				RemoveFromIgnores();
			});
		}

		public override void Prepare(LobbyPlayer player)
		{
			// Unsubscribes from the previous player before base.Prepare replaces viewData;
			// otherwise that player's changes would keep redrawing this panel.
			if (viewData != null) {
				viewData.OnBuddyChange -= UpdateActions;
				viewData.OnIgnoredChange -= UpdateActions;
			}
			 
			base.Prepare(player);
			playerName.text = player.name;
			// Rank 3 shows as "# 3".
			playerRank.text = "# " + player.Rank;
			playerGames.text = player.GamesCount.ToString();
			playerScore.text = player.Score.ToString();

			// OnEnable only runs on activation, so an already active panel subscribes to the new
			// player here.
			if (isActiveAndEnabled)
				OnEnable();
			UpdateActions();
		}

		void OnEnable ()
		{
			if (viewData) {
				viewData.OnBuddyChange -= UpdateActions;
				// Each handler is removed before it is added, so calls from both Prepare and
				// activation leave exactly one subscription.
				viewData.OnBuddyChange += UpdateActions;
				viewData.OnIgnoredChange -= UpdateActions;
				viewData.OnIgnoredChange += UpdateActions;
			}

		}

		void OnDestroy()
		{
			if (viewData) {
				viewData.OnBuddyChange -= UpdateActions;
				viewData.OnIgnoredChange -= UpdateActions;
			}
		}

		public void UpdateActions()
		{
			// The add buttons appear only when the player is neither buddy nor ignored; a buddy
			// shows just the remove-buddy button.
			addIgnoreButton.gameObject.SetActive(!viewData.IsBuddy && !viewData.IsIgnored);
			addBuddyButton.gameObject.SetActive(!viewData.IsBuddy && !viewData.IsIgnored);

			removeIgnoreButton.gameObject.SetActive (viewData.IsIgnored);
			removeBuddyButton.gameObject.SetActive (viewData.IsBuddy);
		}

		public override void Show()
		{
			// Returns when the panel is already open, so a second Show does not replay the entry
			// slide.
			if(panel.isOpen)
			{
				return;
			}
			gameObject.SetActive(true);
			panel.EnterFrom(Vector3.down);
		}
		public override void Hide()
		{
			// The object is deactivated only when the exit slide ends, so the animation plays
			// first.
			panel.ExitTo(Vector3.down, null, () => {
				gameObject.SetActive(false);
			});
		}

		void AddToBuddies()
		{
			PlayersService playersService = Services.Instance.GetService<PlayersService> ();
			playersService.AddBuddy (viewData.globalId);
		}

		void RemoveFromBuddies()
		{
			PlayersService playersService = Services.Instance.GetService<PlayersService> ();
			playersService.RemoveBuddy (viewData.globalId);
		}

		void AddToIgnores()
		{
			PlayersService playersService = Services.Instance.GetService<PlayersService> ();
			playersService.AddIgnore (viewData.globalId);
		}

		void RemoveFromIgnores()
		{
			PlayersService playersService = Services.Instance.GetService<PlayersService> ();
			playersService.RemoveIgnore (viewData.globalId);
		}
	}
}
