/*
 * A catalogue item whose lock, reward and selection state live in the player profile, reached
 * through ProfileService.
 */
using System;
using UnityEngine;
using quarefen.tools.editortools;
using quarefen.VSS;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;

namespace TorveLix.Perudo.Commons
{
	[System.Serializable]
	public class PerudoUnlockable : Model
	{
		public string name;
		
		[GUID]
		public string id;
		public Sprite sprite;

		public int unlockLevel;
		public bool isPurchasable;

		public bool IsUnlockedByDefault
		{
			get
			{
				// Default items need level 0 and no purchase; either condition alone keeps an item
				// out of this set.
				return unlockLevel == 0 && !isPurchasable;
			}
		}

		public bool IsLocked
		{
			get
			{
				ProfileService profileService = Services.Instance.GetService<ProfileService>();
				return !profileService.Profile.HasUnlocked(this);
			}
		}

		public bool WasRewarded
		{
			get
			{
				ProfileService profileService = Services.Instance.GetService<ProfileService>();
				return profileService.Profile.WasRewarded(this);
			}
		}

		/// <summary>
		/// Returns early when already unlocked, so the profile records the reason only for the
		/// first unlock.
		/// </summary>
		public void Unlock(UnlockReason unlockReason)
		{
			if(!IsLocked)
			{
				return;
			}
			ProfileService profileService = Services.Instance.GetService<ProfileService>();
			profileService.Profile.Unlock(this, unlockReason);
		}

		public void SetRewarded()
		{
			ProfileService profileService = Services.Instance.GetService<ProfileService>();
			profileService.Profile.SetRewarded(this);
		}

		public virtual bool IsSelected
		{
			get
			{
				return false;
			}
		}

		public event Action OnSelectionChanged;

		/// <summary>
		/// Selection changes do not raise this by themselves; callers must invoke it after
		/// SetSelected.
		/// </summary>
		public void FireSelectionChanged()
		{
			if(OnSelectionChanged != null)
				OnSelectionChanged();
		}

		public virtual void SetSelected()
		{
			
		}
	}
}
