/*
 * A video catalogue asset, found by video type or by how far the player has progressed on the map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SubjectNerd.Utilities;
using TorveLix.Perudo.PerudoServices;

namespace TorveLix.Perudo.Commons
{
	[System.Serializable]
	public class PerudoVideoData
	{
		public PerudoVideo type;
		public String path;
		public int mapIndex;
	}

	[CreateAssetMenu (menuName = "Perudo/Vidéos")]
	public class PerudoVideos : ScriptableObject
	{
		public List<PerudoVideoData> videos;

		public PerudoVideoData this[PerudoVideo type]
		{
			get
			{
				// Returns null when no entry has that type.
				return videos.Find(a => a.type == type);
			}
		}

		public PerudoVideoData this[int index]
		{
			get
			{
				return videos[index];
			}
		}

		/**
		 * Retrieves the last video with a mapIndex less or equal to the provided mapIndex
		 * 
		 */
		public PerudoVideoData GetLastUnlockedVideo(int mapIndex)
		{
			// "Last" means last in list order, so entries must be sorted by mapIndex. With
			// mapIndex 0, 5 and 9, a query of 6 returns the entry at 5; a query below every entry
			// returns null.
			return videos.FindLast(v => v.mapIndex <= mapIndex);
		}
	}
}
