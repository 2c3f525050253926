/*
 * Splits a map into consecutive sections whose lengths count map indices.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SubjectNerd.Utilities;

namespace TorveLix.Perudo.Commons
{
	[CreateAssetMenu (menuName = "Perudo/Map Sections")]
	public class PerudoMapSections : ScriptableObject
	{
		[Reorderable]
		public List<PerudoMapSection> sections;

		public PerudoMapSection this[int index]
		{
			get
			{
				return sections[index];
			}
		}

		/// <summary>
		/// Keeps a running total of lengths: with lengths 3 and 4, indices 0–2 give the first
		/// section, 3–6 the second, and 7 or more return null.
		/// </summary>
		public PerudoMapSection GetByMapIndex(int mapIndex)
		{
			var total = 0;
			foreach (var section in sections)
			{
				total += section.length;
				if (total > mapIndex)
				{
					return section;
				}
			}

			return null;
		}

		public int LastMapIndex {get{
				// An empty list gives -1.
				return sections.Sum(section=>section.length)-1;
			}}
	}
}
