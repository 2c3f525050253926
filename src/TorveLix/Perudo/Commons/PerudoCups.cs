/*
 * A cup catalogue asset; each entry is an unlockable whose selection is the Cup type stored in the
 * player profile.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using quarefen.tools.editortools;
using quarefen.VSS;
using TorveLix.Perudo.PerudoServices;
using SubjectNerd.Utilities;

namespace TorveLix.Perudo.Commons
{
	[System.Serializable]
	public class PerudoCup : PerudoUnlockable
	{
		public PerudoCupType type;
		public GameObject cupPrefab;

		public override bool IsSelected
		{
			get
			{
				ProfileService profileService = Services.Instance.GetService<ProfileService>();
				return profileService.Profile.Cup == type;
			}
		}

		/// <summary>
		/// Writes the type into the profile only; it neither saves nor raises OnSelectionChanged,
		/// since the base method is empty.
		/// </summary>
		public override void SetSelected()
		{
			ProfileService profileService = Services.Instance.GetService<ProfileService>();
			profileService.Profile.Cup = type;
			base.SetSelected();
		}
	}

	[CreateAssetMenu(menuName = "Perudo/Cups")]
	public class PerudoCups : ScriptableObject
	{
		[Reorderable]
		public List<PerudoCup> cups;

		public PerudoCup this[PerudoCupType type]
		{
			get
			{
				// Returns the first cup of that type, or null when none matches.
				return cups.Find(a => a.type == type);
			}
		}

		public PerudoCup this[int index]
		{
			get
			{
				return cups[index];
			}
		}
	}
}
