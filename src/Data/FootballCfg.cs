using UnityEngine;

namespace RocketFootball.Data {
	public static class FootballCfg {
		private const float TIME_COUNTER_MIN = 1f;
		private const float TIME_COUNTER_MAX = 3f;
		private const float VALUE_PER_SECOND = 50000f;

		// How long a balance counts up to a win: longer for a larger win (values in hundredths).
		public static float GetTimeCounterFromValue(float value) =>
			Mathf.Clamp(value / VALUE_PER_SECOND, TIME_COUNTER_MIN, TIME_COUNTER_MAX);
	}
}
