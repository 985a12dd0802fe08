/*
 * Publishes this object's transform to the model under a per-index ball anchor key whenever the
 * index is assigned.
 */
using org.ElvoMex.Core.Settings;
using SolreTec.Common.Tools.Indexing;
using UnityEngine;

namespace RocketFootball.UI.Player
{
	public class FootballPlayerBallAnchor : MonoBehaviour, IIndexed
	{
		private int _index;

		public int Index
		{
			get => _index;
			set
			{
				_index = value;
                Model.Set($"P{_index}BallAnchor", transform);
            }
		}
	}
}
