/*
 * Sets the border widths of one player slot, and shows or hides its edge glows and borders, from
 * the slot's index among all players; five or more players count as scroll mode.
 */
using UnityEngine;

namespace RocketFootball.UI.Player
{
	[System.Serializable]
	public class FootballPlayerBorders
	{
		[SerializeField] private GameObject _glowLeft;
		[SerializeField] private GameObject _glowRight;
		[SerializeField] private float _borderNormalSize = 12.2f;
		[SerializeField] private RectTransform _borderLeft;
		[SerializeField] private RectTransform _borderRight;

		public void SetBorderSettings(int playersAll, int indexThis)
		{
			bool isFarLeft = indexThis == 0;
			bool isFarRight = indexThis == playersAll - 1;
			bool isScrollMode = playersAll >= 5;
			// The width shrinks past five players, so at 10 players it is 12.2 * 5 / 10 = 6.1.
			float size = _borderNormalSize * (5f / Mathf.Max(5, playersAll));
			_glowLeft.SetActive(isFarLeft && !isScrollMode);
			_glowRight.SetActive(isFarRight && !isScrollMode);
			// In scroll mode the outermost slot's outer border is hidden.
			_borderLeft.gameObject.SetActive(!isScrollMode || !isFarLeft);
			_borderRight.gameObject.SetActive(!isScrollMode || !isFarRight);
			_borderLeft.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
			_borderRight.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
		}
	}
}
