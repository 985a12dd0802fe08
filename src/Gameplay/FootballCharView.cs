/*
 * Drives the footballer's Animator from game events. It tracks play-state values against a ladder
 * of thresholds, starts and stops the running and mistake animations, scales animation speed from
 * a progress curve, and loops random flourish triggers. Run, SetProgress and Stop come in through
 * the IObjectProgress interface, while state changes and trick-time start and stop arrive as bound
 * events. _isRunning gates the trick-time handlers, and _wasEnded makes Stop and ResetThis
 * alternate, so ResetThis does nothing until Stop has run. The flourish loop lives in the
 * inherited Path sequence; it is restarted whenever trick time toggles and cleared on Stop.
 */
using System;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using RocketGame.Bg;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RocketFootball.Gameplay
{
    public class FootballCharView : Binder, IObjectProgress
    {
        #region Fields

        [SerializeField] private Animator _charAnimator;
        [SerializeField] protected AnimationCurve _speedCurve;

        private const string START_TRIGGER = "Idle_Chasing";
        private const string LOSE_TRIGGER = "To_Mistake";
        private const string RESTART_TRIGGER = "Mistake_Idle";
        private const string TRICK_TIME_BOOL = "Trick_Time";
        private const string TO_HEAD_TRIGGER = "To_Head";
        private const string TO_KNEES_TRIGGER = "To_Knees";

        private const int BALL_START_SOUND = 1;
        private const int BALL_END_SOUND = 7;

        private bool _isRunning;
        private bool _wasEnded;
        
        private bool _isTrickTime;
        private const float TRICK_SPEED_UP = 0.25f;

        private PFootballState _stateCurrent;

        /// <summary>
        /// Ascending ladder of state values, and each crossing moves _lastThreshold one rung up.
        /// The first and last entries match STATUS_THRESHOLD_MIN and STATUS_THRESHOLD_MAX, which
        /// OnStateChanged uses to enter and leave the ladder.
        /// </summary>
        private ulong[] _statusThresholds = new[] { 300UL, 600UL, 1200UL, 2000UL, 5000UL, 10000UL, 20000UL, 50000UL };
        
        private const ulong STATUS_THRESHOLD_MIN = 300UL;
        private const ulong STATUS_THRESHOLD_MAX = 50000UL;
        
        /// <summary>
        /// Zero means the ladder has not been entered since the first state or the last Bet phase.
        /// </summary>
        private ulong _lastThreshold;
        
        private float _lastGlobalProgress;
        
        private const float ANIM_REGULAR_DIVERSITY_MIN_TIME = 4f;
        private const float ANIM_REGULAR_DIVERSITY_MAX_TIME = 8f;
        private const float ANIM_TRICK_DIVERSITY_MIN_TIME = 0.8f;
        private const float ANIM_TRICK_DIVERSITY_MAX_TIME = 1.3f;

        #endregion

        protected override void BindOnStart()
        {
            base.BindOnStart();

            AutoBind<PFootballState>("OnStateChanged", OnStateChanged);
            
            AutoBind("OnStartTrickTime", OnStartTrickTime);
            AutoBind("OnStopTrickTime", OnStopTrickTime);
        }

        #region Status

        /// <summary>
        /// Only the very first state and Bet states reset the ladder. Any other state that is not
        /// Play is ignored and does not replace _stateCurrent.
        /// </summary>
        private void OnStateChanged(PFootballState state)
        {
            if (_stateCurrent == null)
            {
                _stateCurrent = state;
                _lastThreshold = 0;
                return;
            }

            if (state.GameState == PEventGameState.Bet)
            {
                _stateCurrent = state;
                _lastThreshold = 0;
                return;
            }

            if (state.GameState != PEventGameState.Play)
            {
                return;
            }

            _stateCurrent = state;

            if (_lastThreshold == 0)
            {
                _lastThreshold = STATUS_THRESHOLD_MIN;
            }
            
            // Stopping at the top rung also keeps the Where filter below from ever coming back
            // empty, which Min would reject with an exception.
            if (_lastThreshold == STATUS_THRESHOLD_MAX)
            {
                return;
            }

            // The ladder advances a single rung per update even when the value jumps several. With
            // _lastThreshold at 300 and a Value of 5000, the next rung is 600 and ShowTrick runs
            // once.
            if (_stateCurrent.Value > _lastThreshold)
            {
                _lastThreshold = _statusThresholds
                    .Where(x => x > _lastThreshold)
                    .Min();
                
                ShowTrick();
            }
        }

        private void ShowTrick()
        {
        }

        #endregion
        
        #region Common

        /// <summary>
        /// Undoes Stop. It only acts after Stop has set _wasEnded, and then turns off the trick
        /// flag and fires the restart trigger.
        /// </summary>
        public void ResetThis()
        {
            if (!_wasEnded)
            {
                return;
            }

            _wasEnded = false;
            
            _charAnimator.SetBool(TRICK_TIME_BOOL, false);
            _charAnimator.SetTrigger(RESTART_TRIGGER);
        }

        /// <summary>
        /// Guarded so repeated calls do not refire the start trigger. Stop clears _isRunning, so
        /// Run works again after a Stop.
        /// </summary>
        public void Run()
        {
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;
            
            _charAnimator.SetTrigger(START_TRIGGER);
            
            StartDiversityAnimCheck();
        }

        public void SetProgress(float globalProgress)
        {
            _lastGlobalProgress = globalProgress;
            
            // The speed is the curve value plus a flat 0.25 bonus during trick time, so a curve
            // value of 1.0 gives a speed of 1.25.
            _charAnimator.speed = _speedCurve.Evaluate(globalProgress) 
                                  + (_isTrickTime ? TRICK_SPEED_UP : 0f);
        }

        /// <summary>
        /// Reapplies the last progress so a change to _isTrickTime alters the speed at once instead
        /// of waiting for the next SetProgress.
        /// </summary>
        private void RefreshProgress()
        {
            SetProgress(_lastGlobalProgress);
        }
        
        public void Stop()
        {
            if (_wasEnded)
            {
                return;
            }
            
            _wasEnded = true;
            _isRunning = false;
            // Trick time is cleared before RefreshProgress so the mistake animation plays without
            // the trick speed bonus.
            _isTrickTime = false;
            
            RefreshProgress();
            
            _charAnimator.SetBool(TRICK_TIME_BOOL, false);
            _charAnimator.SetTrigger(LOSE_TRIGGER);
            
            StopDiversityAnimCheck();
        }
        
        #endregion
                
        #region Tricks
        
        /// <summary>
        /// Ignored unless running, so trick events arriving before Run or after Stop leave the
        /// animator untouched.
        /// </summary>
        private void OnStartTrickTime()
        {
            if (!_isRunning)
            {
                return;
            }
            
            _isTrickTime = true;
            
            RefreshProgress();

            _charAnimator.SetBool(TRICK_TIME_BOOL, true);
            
            // Restarting the loop picks a delay from the trick range right away, instead of
            // letting a pending 4 to 8 second wait finish first.
            StartDiversityAnimCheck();
        }

        private void OnStopTrickTime()
        {
            if (!_isRunning)
            {
                return;
            }
            
            _isTrickTime = false;
            
            RefreshProgress();
            
            _charAnimator.SetBool(TRICK_TIME_BOOL, false);

            StartDiversityAnimCheck();
        }

        #endregion
        
        #region DiversityAnim
        
        /// <summary>
        /// Any running sequence is stopped first so only one flourish loop exists. The new sequence
        /// waits, fires a trigger, then calls this method again to schedule the next round with a
        /// fresh random delay.
        /// </summary>
        private void StartDiversityAnimCheck()
        {
            Path?.StopPath();
            
            float waitTimer = _isTrickTime
                ? UnityEngine.Random.Range(ANIM_TRICK_DIVERSITY_MIN_TIME, ANIM_TRICK_DIVERSITY_MAX_TIME)
                : UnityEngine.Random.Range(ANIM_REGULAR_DIVERSITY_MIN_TIME, ANIM_REGULAR_DIVERSITY_MAX_TIME);

            Path = new CPath()
                .Wait(waitTimer)
                .Action(SetDiversityCheck)
                .Action(StartDiversityAnimCheck);
        }

        private void SetDiversityCheck()
        {
            // During trick time the head and knee triggers are chosen with equal odds; otherwise
            // only the head trigger fires.
            if (_isTrickTime)
            {
                if(UnityEngine.Random.value < 0.5f)
                {
                    _charAnimator.SetTrigger(TO_HEAD_TRIGGER);
                    return;
                }
                
                _charAnimator.SetTrigger(TO_KNEES_TRIGGER);
            }
            else
            {
                _charAnimator.SetTrigger(TO_HEAD_TRIGGER);
            }
        }

        private void StopDiversityAnimCheck()
        {
            Path?.StopPath();
            // Setting Path to null after stopping it ends the self-rescheduling loop.
            Path = null;
        }
        
        #endregion

        #region Sounds

        private void OnBallBounce()
        {
            Model.EventManager.Invoke("OnBallBounce");
            // The int overload of Random.Range excludes its maximum, so the clip name runs from
            // ball_1 through ball_6.
            Model.EventManager.Invoke("OnSoundManagerPlay", $"ball_{UnityEngine.Random.Range(BALL_START_SOUND, BALL_END_SOUND)}");
        }
        #endregion

        private void OnLoseAnimation()
        {

        }
    }
}
