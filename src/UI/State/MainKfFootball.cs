/*
 * Drives the main multiplier display, whose values are in hundredths, so 100 reads as 1.00x. State
 * callbacks from the base class reset the value on Bet and Play and hold it on Lose. During Play,
 * each new state value starts an easing path from the current value to that target, and every step
 * goes through CurrentValue, which also writes the model key "MainKfView". Trick start and stop
 * events switch between a bounce mode, where ball bounces pulse the text, and a ticks mode, where
 * a second trick text mirrors the main one.
 */
using System;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Utils;
using org.ElvoMex.Tools.Anims.AnimCore;
using ZalmeNo.Internal.Proto.Stellar;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SolreTec.GameUtils;
using static ZalmeNo.Internal.Proto.Stellar.PEventGameState;

namespace RocketFootball.UI.State
{
	public class MainKfFootball : AFootballStateBehaviour
	{
		[SerializeField] private float _mSpaceRate = 0.62f;
		[SerializeField] private float _mXSpaceRate = 0.61f;
		[SerializeField] private float _xSizeRate = 0.75f;

		[SerializeField] private TMP_Text _tbKf;
		[SerializeField] private Material _kfRegularMaterial;
		[SerializeField] private Material _kfTrickMaterial;
		[SerializeField] private AxAnim _openKf;

		[SerializeField] private AxAnim _trickAnim;
		[SerializeField] private TMP_Text _tbTrickKf;
		[SerializeField] private AxScriptableAnimChangeable _trickSuccessAnim;

		[Space]
		[SerializeField] private Image _bounceEffectImage;
		[SerializeField] private Color _regularBounceEffectColor;
		[SerializeField] private Color _loseBounceEffectColor;

		[Space]
		[SerializeField] private TMP_Text _tbLoseKf;
		[SerializeField] private AxAnim _loseKfAnim;
		[SerializeField] private float _loseTickTime = 0.5f;

		[Space]
		[SerializeField] private AxAnim _bounceOnLoseAnim;
		[SerializeField] private AxAnim _bounceOnLoseBackScaleAnim;
		[SerializeField] private AxAnim _bounceOnLoseBackAlphaAnim;

		[Header("Bounce")] [SerializeField]  private AxAnim _bounceAnim;
		[SerializeField] private AxAnim _bounceBackScaleAnim;
		[SerializeField] private AxAnim _bounceBackAlphaAnim;

		[Space]
		[SerializeField] private TMP_Text _tbKfBackground;
		[SerializeField] private AxAnim _bounceBackTextScaleAnim;
		[SerializeField] private AxAnim _bounceBackTextAlphaAnim;


		/// <summary>
		/// Seconds for one easing run; OnTickTimeChanged replaces it from the model's millisecond
		/// value.
		/// </summary>
		private float _tickTime = 0.1f;

		private long _currentTargetValue = 100L;
		private long _currentValue = 100L;
		/// <summary>
		/// True after a trick ended without success, and SetLoseStatus then skips the bounce pulse.
		/// </summary>
		private bool _wasLastTrickOnLose;
		/// <summary>
		/// Every write is mirrored into the model under "MainKfView", so components bound to that
		/// key see each step.
		/// </summary>
		private long CurrentValue
		{
			get => _currentValue;
			set
			{
				_currentValue = value;
				Model.Set("MainKfView", value);
			}
		}

		private enum KfAddMode
		{
			OnBounce = 0,
			Ticks = 1,
		}
		private KfAddMode _kfAddMode;

		private PEventGameState _lastGameState = Bet;

		public MainKfFootball()
		{
			AddStart(StartInit);
		}

		protected void StartInit()
		{
			// Called with no value, this hides the multiplier text.
			SetKfValue();
			// Cleared to 0 so that the first Play target, even 100, differs from it and starts a
			// path.
			_currentTargetValue = 0;
			AutoBind("OnTickTimeChanged", OnTickTimeChanged);
		}

		protected override void BindOnStart()
		{
			base.BindOnStart();
			AutoBind("OnStartTrickTime", TryShowTrick);
			AutoBind<bool>("OnStopTrickTime", TryHideTrick);
			AutoBind("OnBallBounce", OnBallBounce);
		}



		public void OnTickTimeChanged()
		{
			// Converts milliseconds to seconds; the 200 default gives 0.2 s.
			_tickTime = Model.GetLong("TickTime", 200L) / 1000f;
		}

		protected override void ApplyState(PFootballState state)
		{
			base.ApplyState(state);
			// Only Play values start easing here.
			if (state.GameState == Play)
			{
				TickIntervals((long) state.Value);
			}
		}

		private void UpdateKfAddState(KfAddMode nextKfAddMode)
		{
			if (_kfAddMode == nextKfAddMode) return;
			_kfAddMode = nextKfAddMode;
		}

		private void OnBallBounce()
		{
			// Pulses only in bounce mode during Play, and not while the trick-success animation
			// runs.
			if (_kfAddMode != KfAddMode.OnBounce || StateCurrent.GameState != Play) return;
			if (_trickSuccessAnim.IsPlaying) return;
			ShowBallBounceEffect();
		}

		private void ShowBallBounceEffect()
		{
			_bounceAnim.Play();
			_bounceBackScaleAnim.Play();
			_bounceBackAlphaAnim.Play();
		}

		protected override void SetBetStatus()
		{
			_lastGameState = Bet;
			_wasLastTrickOnLose = false;
			UpdateKfAddState(KfAddMode.OnBounce);
			_tbLoseKf.gameObject.SetActive(false);
			// Bet resets the value to 1.00x, clears the path and hides the text.
			CurrentValue = 100L;
			Path = null;
			SetKfValue();
			_openKf.ResetThis();
			_tbKf.fontSharedMaterial = _kfRegularMaterial;
			_tbKf.color = Color.white;
			_bounceEffectImage.color = _bounceEffectImage.color.SetR(_regularBounceEffectColor.r)
				.SetG(_regularBounceEffectColor.g).SetB(_regularBounceEffectColor.b);
		}

		protected override void SetPlayStatus()
		{
			_lastGameState = Play;
			_wasLastTrickOnLose = false;
			UpdateKfAddState(KfAddMode.OnBounce);
			_tbLoseKf.gameObject.SetActive(false);
			CurrentValue = 100L;
			_openKf.Play();
			// Shows at least 1.00x even if the state value is lower.
			SetKfValue(Math.Max(CurrentValue, (long) StateCurrent.Value));
			_tbKf.fontSharedMaterial = _kfRegularMaterial;
			_tbKf.color = Color.white;
			_bounceEffectImage.color = _bounceEffectImage.color.SetR(_regularBounceEffectColor.r)
				.SetG(_regularBounceEffectColor.g).SetB(_regularBounceEffectColor.b);
		}

		protected override void SetLoseStatus()
		{
			_lastGameState = Win;
			Path = null;
			SetKfValue(Math.Max(CurrentValue, (long) StateCurrent.Value));
			_tbKf.fontSharedMaterial = _kfRegularMaterial;
			_bounceEffectImage.color = _bounceEffectImage.color.SetR(_loseBounceEffectColor.r)
				.SetG(_loseBounceEffectColor.g).SetB(_loseBounceEffectColor.b);
			// The pulse is skipped while the trick-success animation plays or after a failed
			// trick.
			if (!_trickSuccessAnim.IsPlaying && !_wasLastTrickOnLose)
			{
				ShowBallBounceEffect();
			}

			_tbLoseKf.gameObject.SetActive(true);
			// The lose text takes a copy of the final multiplier before its animation.
			_tbLoseKf.text = _tbKf.text;
			_loseKfAnim.Play();
		}

		private void TickIntervals(long targetValue)
		{
			// Equal targets are ignored, so a running path is not restarted.
			if (_currentTargetValue == targetValue) return;
			_currentTargetValue = targetValue;
			long start = CurrentValue;
			Path = EasingPath.EasingLinear(CPath.Create(), _tickTime, start, targetValue,
				f =>
				{
					// Steps are floored at 100, so from 100 to a target of 250 the text climbs
					// from 1.00x toward 2.50x over _tickTime.
					CurrentValue = Math.Max((long) f, 100L);
					SetKfValue(CurrentValue);
				});
		}

		/// <summary>
		///    Устанавливает текст КОЭФФИЦИЕНТА (основного и, в режиме трюка, трюкового)
		/// </summary>
		/// <param name="value">
		///    Если этот параметр не указан, или указан, как NULL - КОЭФФИЦИЕНТ отключается, в ином случае - отображается.
		///    Значение попадает на КОЭФФИЦИЕНТ с умножением на 100, т.к. в игре все значения передаются с умножением на 100,
		///    например
		///    ставка на шарик: 0.3 TON = 30 | 93.5 TON = 9350 | 12.5 USD = 1250
		/// </param>
		private void SetKfValue(long? value = null)
		{
			//если не указано значение - скрывается текст КОЭФФИЦИЕНТА
			bool hasValue = value.HasValue;
			_tbKf.gameObject.SetActive(hasValue);
			if (hasValue)
			{
				// Splits hundredths into whole and fractional parts, so 1205 gives main 12 and sub
				// 5, which {3:00} prints as 12.05.
				long main = value.Value / 100L;
				long sub = value.Value - main * 100;


				// Spacing and the x glyph size scale with the font size, so the digits keep fixed
				// widths at any size.
				float sizeX = _tbKf.fontSize * (_xSizeRate);
				float sizeY = _tbKf.fontSize * (_mSpaceRate);
				string mono =
                    "<mspace={0}>{1}</mspace>" +
                    ".<mspace={2}>{3:00}" +
                    "<mspace={4}><size={5}><b>x</b></size>" +
                    "</mspace>" +
                    "</mspace>";
				string formatStr = string.Format(mono, sizeY, main, sizeY, sub, sizeX * _mXSpaceRate, sizeX);
				_tbKf.text = formatStr;
				// The trick text follows only in ticks mode.
				if (_kfAddMode == KfAddMode.Ticks)
				{
					_tbTrickKf.text = formatStr;
				}
			}
		}

		private void TryShowTrick()
		{
			_wasLastTrickOnLose = false;
			// Stops any bounce pulse, swaps to the trick material and shows the trick text with
			// the current value before entering ticks mode.
			_bounceAnim.Stop();
			_tbKf.fontSharedMaterial = _kfTrickMaterial;
			_tbTrickKf.gameObject.SetActive(true);
			_tbTrickKf.text = _tbKf.text;
			UpdateKfAddState(KfAddMode.Ticks);
		}

		private void TryHideTrick(bool isSuccess)
		{
			// A failed trick is remembered so the lose state skips its pulse; either way, the
			// regular material and bounce mode return.
			_wasLastTrickOnLose = !isSuccess;
			if (isSuccess)
			{
				_trickSuccessAnim.Play();
			}

			_tbKf.fontSharedMaterial = _kfRegularMaterial;
			_tbTrickKf.gameObject.SetActive(false);
			UpdateKfAddState(KfAddMode.OnBounce);
		}
	}
}
