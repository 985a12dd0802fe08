/*
 * Slides this object's transform between two local positions on a repeating cycle while the
 * character is moving. Bound events switch movement on and off, and SetProgress sets the speed
 * from a curve. A per-frame update registered in the constructor advances a 0 to 1 progress that
 * wraps around and can raise an event each time it does.
 */
using org.ElvoMex.Core;
using UnityEngine;

namespace RocketFootball.Gameplay
{
    public class MovingGameplayObjectsView : Binder, IObjectProgressOnly
    {
        [SerializeField] protected float _speedMultiplier = 1f;
        [SerializeField] protected AnimationCurve _speedCurve;

        [SerializeField] private Transform[] _movingObjects;
        
        [Header("Options")]
        [SerializeField] protected Vector3 _startLocalPosition;
        [SerializeField] protected Vector3 _endLocalPosition;
        
        [Space]
        [SerializeField] protected string _onResetEvent;
        
        [SerializeField][Range(0f, 1f)] private float _currentProgress;

        private float _speed;
        private bool _needMove;
        
        public MovingGameplayObjectsView()
        {
            AddUpdate(UpdateThis);
        }
        
        protected override void BindOnStart()
        {
            base.BindOnStart();
            
            AutoBind("OnRocketFootballCharStartMoving", Run);
            AutoBind("OnRocketFootballCharStopMoving", Stop);
        }
        
        public void Run()
        {
            _needMove = true;
        }

        public void SetProgress(float globalProgress)
        {
            _speed = _speedCurve.Evaluate(globalProgress);
        }

        public void Stop()
        {
            _needMove = false;
        }

        private void UpdateThis()
        {
            // A zero or negative curve value halts movement rather than running it backwards.
            if (!_needMove || _speed <= 0f)
            {
                return;
            }

            var speedDelta = _speed * _speedMultiplier * Time.deltaTime;
            _currentProgress += speedDelta;
            
            bool wasReset = false;
            // The overshoot is kept, not discarded: a progress of 0.95 plus a step of 0.1 becomes
            // 0.05 and flags a reset.
            if (_currentProgress >= 1f)
            {
                _currentProgress %= 1f;
                wasReset = true;
            }
            
            UpdateObjectPositions(wasReset);
        }

        private void UpdateObjectPositions(bool wasReset)
        {
            var newPosition = Vector3.Lerp(_startLocalPosition, _endLocalPosition, _currentProgress);
            
            transform.localPosition = newPosition;
            
            // The reset event fires only on frames where the progress wrapped, and only when an
            // event name is configured.
            if (wasReset && !string.IsNullOrEmpty(_onResetEvent))
            {
                Model.EventManager.Invoke(_onResetEvent);
            }
        }
    }
}
