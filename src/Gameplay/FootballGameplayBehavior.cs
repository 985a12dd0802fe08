/*
 * Drives a rising game rate while play runs and spreads it to child objects as a clamped 0–1
 * progress, plus speed and multiplier values read from two curves. The base class's awake, update
 * and destroy hooks call Init, UpdateThis and DestroyThis. The status overrides switch between
 * running, where each update adds elapsed time to the rate, and stopped, where an easing path
 * brings the rate back to zero. Speed and multiplier ratio only change while running, so during
 * the decay only progress and Multiplier follow the falling rate.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Settings;
using RocketFootball.UI.State;
using RocketGame.Bg;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;

namespace RocketFootball.Gameplay
{
    public class FootballGameplayBehavior : AFootballStateBehaviour
    {
        [SerializeField] protected AnimationCurve _speedCurve;
        [SerializeField] protected AnimationCurve _multipleCurve;

        public float Multiplier 
        {
            get => _multiplier;
            set
            {
                _multiplier = value;
                SetMultiplierRatio(_multiplier / _maxMultiplier);
            }
        }
        protected float _multiplier;

        [SerializeField] protected float _maxMultiplier = 32f;

        [Header("Lose")] [SerializeField] float timeStop;

        private bool _isRun;
        private float _multiplierRatio;
        private float _rate;
        private float _speed;
        private List<IObjectProgress> _speedObjects;
        private List<IObjectProgressOnly> _progressObjects;

        public FootballGameplayBehavior()
        {
            AddAwake(Init);
            AddUpdate(UpdateThis);
            AddDestroy(DestroyThis);
        }

        protected void Init()
        {
            Stop();
            
            SetSpeed(0);

            // Both lists are collected once here; child objects added later never receive
            // progress.
            _speedObjects = GetComponentsInChildren<IObjectProgress>().ToList();
            _progressObjects = GetComponentsInChildren<IObjectProgressOnly>().ToList();
        }

        private void UpdateThis()
        {
            // The rate stops growing at _maxMultiplier, but the last step can pass it slightly;
            // SetRate clamps the progress.
            if (!_isRun || _rate >= _maxMultiplier)
            {
                return;
            }
            
            SetRate(_rate + Time.deltaTime);
        }

        private void Run()
        {
            // Clearing the decay path started by Stop keeps it from pulling the rate back toward
            // zero while it grows again.
            Path?.StopPath();
            Path = null;
            
            _speedObjects.ForEach(obj => { obj.Run(); });
            _isRun = true;
        }

        private void Stop()
        {
            var rateCurrent = _rate;

            _isRun = false;

            // The rate captured above is lerped to zero over timeStop; with rate 10, f = 0.5 gives
            // 5.
            Path = EasingPath.EasingLinear(CPath.Create(), timeStop, 0, 1, (f) =>
            {
                SetRate(Mathf.Lerp(rateCurrent, 0, f));
            });
        }

        private void SetRate(float rate)
        {
            _rate = rate;
            // With the default maximum of 32, a rate of 8 gives progress 0.25, and a rate of 40
            // clamps to 1.
            float globalProgress = rate / _maxMultiplier;
            globalProgress = Mathf.Clamp01(globalProgress);

            _speedObjects.ForEach(obj => { obj.SetProgress(globalProgress); });
            _progressObjects.ForEach(obj => { obj.SetProgress(globalProgress); });

            // Both curves are evaluated at the raw rate, not at the clamped progress.
            SetSpeed(_speedCurve.Evaluate(_rate));
            Multiplier = _multipleCurve.Evaluate(_rate);
        }

        private void SetSpeed(float value)
        {
            if (!_isRun)
            {
                return;
            }

            _speed = value;
        }
        
        protected override void SetBetStatus()
        {
            Debug.Log("[FootballGameplayBehavior] SetBetStatus");
            _speedObjects.ForEach(obj => { obj.ResetThis(); });

            // Set directly because SetSpeed ignores values once the run has stopped.
            _speed = 0;
            
            Stop();
        }

        protected override void SetLoseStatus()
        {
            Debug.Log("[FootballGameplayBehavior] SetLoseStatus");
            _speedObjects.ForEach(obj => { obj.Stop(); });

            Stop();
        }

        protected override void SetPlayStatus()
        {
            Debug.Log("[FootballGameplayBehavior] SetPlayStatus");
            if (StateCurrent.GameState == PEventGameState.Play)
            {
                // The elapsed time is divided by 1000, so 5000 gives 5 for the rate.
                var difference = (StateCurrent.CurrentTime - StateCurrent.StartTime) / 1000d;

                // The rate only jumps forward, and only after more than 2 units; elapsed 5 with a
                // local rate of 1 sets the rate to 5.
                if (difference > 2 && difference > _rate)
                {
                    SetRate((float) difference);
                }
            }

            Run();
        }

        private void SetMultiplierRatio(float value)
        {
            if (!_isRun)
            {
                return;
            }

            _multiplierRatio = value;
        }

        private void DestroyThis()
        {

        }
    }
}
