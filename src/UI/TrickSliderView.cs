/*
 * Shows a slider for the freestyle trick window during play. ApplyState passes the state's
 * freestyle and current time to ApplyFreestyle, which starts the slider at the fraction of the
 * window left and eases TrickProgress linearly to zero over the remaining seconds. Each
 * TrickProgress change moves the slider, publishes "FootballTrickProgress" to the model and fades
 * the canvas group in above zero or out at zero. Trick start and stop fire animations and sound
 * and model events once each, and the bet and lose statuses clear the window.
 */
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims.AnimCore;
using RocketFootball.UI.State;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;
using UnityEngine.UI;

namespace RocketFootball.UI
{
    public class TrickSliderView : AFootballStateBehaviour
    {
        [SerializeField] private Slider _slider;
        [SerializeField] private CanvasGroup _canvasGroup;
        [Space]
        [SerializeField] private AxAnim _startTrickAnims;
        [SerializeField] private AxAnim _endTrickAnims;
        [SerializeField] private AxAnim _trickTimeAnim;
        [SerializeField] private AxAnim _successTrickTimeAnim;
        [SerializeField] private AnimationCurve _trickVolumeCurve;

        [Space]
        [SerializeField] private float _showTime = 0.5f;
        [SerializeField] private float _hideTime = 0.4f;

        private bool _isShowing;
        private bool _wasTrickTime;
        private const float END_TRICKS_DELAY = 0.75f;
        /// <summary>
        /// Decides whether hiding waits END_TRICKS_DELAY and whether a finished trick counts as a
        /// success; after a loss it holds Win.
        /// </summary>
        private PEventGameState _lastGameState = PEventGameState.Bet;

        private TrickSliderView()
        {
            AddAwake(AwakeThis);
        }

        private void AwakeThis()
        {
            _startTrickAnims.ResetThis();
            // This runs while _isShowing is still false, so zero progress leaves the canvas hidden
            // without calling StartHide.
            TrickProgress = 0;

            _freestylePath?.StopPath();
            _freestylePath = null;
            _canvasGroup.alpha = 0f;
        }

        private const long FREESTYLE_START_DELTA_TIME = 3000;

        private PFootballFreestyle _lastFreestyle;
        private long _lastCurrentTime;
        private CPath _freestylePath;
        private float _trickProgress;

        private float TrickProgress
        {
            get => _trickProgress;
            set
            {
                _trickProgress = value;
                OnFootballTrickProgressChanged(_trickProgress);
                Model.Set("FootballTrickProgress", value);
            }
        }

        protected override void BindOnStart()
        {
            base.BindOnStart();
        }

        private void OnFootballTrickProgressChanged(float progress)
        {
            _slider.value = progress;

            if (progress <= 0 && _isShowing)
            {
                StartHide();
            }
            else if (progress > 0 && !_isShowing)
            {
                StartShow();
            }
        }

        private void StartShow()
        {
            if (_isShowing) return;

            _isShowing = true;

            Model.EventManager.Invoke("OnSoundManagerPlay", "freestyle_frenzy_in");

            Path?.StopPath();

            var currentAlpha = _canvasGroup.alpha;

            // The fade time scales with the distance left: from alpha 0.4 with a 0.5 s show time
            // the fade takes 0.3 s.
            var time = _showTime * (1f - currentAlpha);
            Path = EasingPath.EasingLinear(new CPath(), time, currentAlpha, 1f, progress => _canvasGroup.alpha = progress);
        }

        private void StartHide()
        {
            if (!_isShowing) return;

            _isShowing = false;

            Model.EventManager.Invoke("OnSoundManagerStop", "freestyle_frenzy_in");
            Model.EventManager.Invoke("OnSoundManagerStop", "freestyle_frenzy_out");

            Path?.StopPath();

            var currentAlpha = _canvasGroup.alpha;

            // With alpha 1 and the default 0.4 s the fade takes 0.4 s; a half-faded canvas takes
            // 0.2 s.
            var time = _hideTime * currentAlpha;

            var delay = 0f;
            // Only a window that ran out during play lingers; the bet and lose handlers set
            // _lastGameState before zeroing progress, so their hide starts at once.
            if (_lastGameState == PEventGameState.Play)
            {
                delay = END_TRICKS_DELAY;
            }
            
            Path = EasingPath.EasingLinear(new CPath().Wait(delay), time, currentAlpha, 0f,
                progress => { _canvasGroup.alpha = progress; });
            
            // OnStopTrickTime is called only from here, so trick time ends whenever progress drops
            // to zero while the slider is shown.
            OnStopTrickTime();
        }
        
        private void OnStartTrickTime()
        {
            // The flag pairs each start with one stop, even when a new window arrives while one is
            // running.
            if (_wasTrickTime) return;
            
            _wasTrickTime = true;
            _endTrickAnims.Stop();
            _startTrickAnims.Play();
            _trickTimeAnim.Play();
            
            Model.EventManager.Invoke("OnStartTrickTime");
            Model.EventManager.Invoke("OnSoundManagerStop", "freestyle_frenzy_in");
            Model.EventManager.Invoke("OnSoundManagerPlay", "freestyle_frenzy_out");
        }

        private void OnStopTrickTime()
        {
            if (!_wasTrickTime) return;

            _wasTrickTime = false;
            _startTrickAnims.Stop();
            _trickTimeAnim.Stop();
            _endTrickAnims.Play();
            
            // Success means the window ended while still in play; a reset from bet or lose reports
            // false.
            var success = _lastGameState == PEventGameState.Play;
            if (success)
            {
                _successTrickTimeAnim.Play();
            }
            
            Model.EventManager.Invoke("OnStopTrickTime", success);
        }

        protected override void ApplyState(PFootballState state)
        {
            base.ApplyState(state);
            if (state.GameState == PEventGameState.Play 
                && state.Freestyle != null)
            {
                ApplyFreestyle(state.Freestyle, state.CurrentTime);
            }
        }

        private void ApplyFreestyle(PFootballFreestyle freestyle, long currentTime)
        {
            // The same window at the same current time is ignored, so repeated identical states do
            // not restart the countdown.
            if (freestyle == null || 
                (_lastFreestyle != null 
                 && freestyle.StartTime == _lastFreestyle.StartTime
                 && freestyle.EndTime == _lastFreestyle.EndTime
                 && currentTime == _lastCurrentTime)
               ) return;

            _freestylePath?.StopPath();

            // A window that is already over clears progress without being recorded, so it is not
            // filtered by the check above later.
            if (currentTime > freestyle.EndTime)
            {
                _freestylePath = null;   
                TrickProgress = 0f;
                return;
            }

            _lastFreestyle = freestyle;
            _lastCurrentTime = currentTime;

            // Before StartTime neither branch runs, and progress stays as it was once the path has
            // stopped.
            if (_lastCurrentTime >= _lastFreestyle.StartTime && _lastCurrentTime < _lastFreestyle.EndTime)
            {
                // Example: start 10000, end 20000, current 14000 gives 6000 ms left of 10000, so
                // the countdown runs 6 s from 0.6; timeFull cannot be zero here because the branch
                // needs StartTime <= current < EndTime.
                var timeLeft = _lastFreestyle.EndTime - _lastCurrentTime;
                var timeFull = _lastFreestyle.EndTime - _lastFreestyle.StartTime;

                var time = timeLeft * 0.001f;
                var from = (float)timeLeft / timeFull;
                
                // Progress jumps to 1 before the easing begins at the computed fraction; this
                // shows the slider if it is hidden.
                TrickProgress = 1;
                
                OnStartTrickTime();
                
                // The closing action sets progress to 0, which hides the slider and ends trick
                // time, reported as success if the state is still play.
                _freestylePath = EasingPath.EasingLinear(CreateNewPath(), time, from, 0, 
                    progress =>
                    {
                        TrickProgress = progress;
                        // The curve maps the remaining progress to the volume of the trick-time
                        // sound.
                        Model.EventManager.Invoke("OnSoundManagerSetVolume", "freestyle_frenzy_out",
                            _trickVolumeCurve.Evaluate(progress));
                    })
                    .Action(() => TrickProgress = 0f);
            }
            else if (_lastCurrentTime >= _lastFreestyle.EndTime)
            {
                TrickProgress = 0f;
            }
        }


        protected override void SetBetStatus()
        {
            _lastGameState = PEventGameState.Bet;
            _freestylePath?.StopPath();
            _freestylePath = null;
            // Set after _lastGameState, so the hide runs without the end-of-tricks delay and trick
            // time ends as unsuccessful.
            TrickProgress = 0f;
            
            // Forgetting the last window lets the next play state start a countdown even when its
            // times are the same.
            _lastFreestyle = null;
            _lastCurrentTime = 0;
        }

        protected override void SetPlayStatus()
        {
            _lastGameState = PEventGameState.Play;
        }

        protected override void SetLoseStatus()
        {
            _lastGameState = PEventGameState.Win;
            _freestylePath?.StopPath();
            _freestylePath = null;
            TrickProgress = 0f;
            
            _lastFreestyle = null;
            _lastCurrentTime = 0;
        }
    }
}
