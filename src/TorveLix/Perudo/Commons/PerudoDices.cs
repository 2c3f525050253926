/*
 * A die catalogue asset; each entry is an unlockable whose selection is the Die type stored in the
 * player profile.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using quarefen.tools.editortools;
using SubjectNerd.Utilities;
using quarefen.VSS;
using TorveLix.Perudo.PerudoServices;

namespace TorveLix.Perudo.Commons
{
	[System.Serializable]
	public class PerudoDice : PerudoUnlockable
	{
		public PerudoDiceType type;
		public GameObject diePrefab;

		public override bool IsSelected
		{
			get
			{
				ProfileService profileService = Services.Instance.GetService<ProfileService>();
				return profileService.Profile.Die == type;
			}
		}

		/// <summary>
		/// Writes the type into the profile only; it neither saves nor raises OnSelectionChanged,
		/// since the base method is empty.
		/// </summary>
		public override void SetSelected()
		{
			ProfileService profileService = Services.Instance.GetService<ProfileService>();
			profileService.Profile.Die = type;
			base.SetSelected();
		}
	}

	[CreateAssetMenu(menuName = "Perudo/Dices")]
	public class PerudoDices : ScriptableObject
	{
		[Reorderable]
		public List<PerudoDice> dices;

		public PerudoDice this[PerudoDiceType type]
		{
			get
			{
				// Returns the first die of that type, or null when none matches.
				return dices.Find(a => a.type == type);
			}
		}

		public PerudoDice this[int index]
		{
			get
			{
				return dices[index];
			}
		}
	}
}
