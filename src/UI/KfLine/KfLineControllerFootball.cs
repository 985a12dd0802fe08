/*
 * Drives a vertical strip of cloned items that scroll while a round is in play, styling each by
 * its distance to a target rocket and feeding them values from a shared KfLineDataHolder. Awake
 * clones the items, Start lays them out and hands each the same holder, and the state callbacks
 * switch between bet (hidden), play (reset, seed values, accelerate) and lose (decelerate, stop
 * producing values). Every frame moves all items by the current speed and restyles them; once a
 * round has started and the holder's RequestCount reaches a threshold, a new CalcKf value is
 * pushed. A local millisecond clock ticks between server states and ApplyState resyncs it.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Utils;
using RocketFootball.UI.State;
using RocketGame.KfLine;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;

namespace RocketFootball.UI.KfLine
{
    public class KfLineControllerFootball: AFootballStateBehaviour
    {
        [SerializeField] private float _sizeItemY = 50f;
        [SerializeField] private KfLineItem _proto;
        [SerializeField] private float _speedForce = 1f;
        [SerializeField] private int _count = 8;
        [SerializeField] private RectTransform _container;
        [SerializeField] private RectTransform _targetRocket;
        [SerializeField] private long _timeFromLastStateMax = 300;
        [SerializeField] private float _maxItemDistance = 5f;
        [SerializeField] private float _scaleRate = 1f;
        [SerializeField] private Gradient _colorItemsLifetime;
        [SerializeField] private Gradient _extraAlphaGradient;
        [SerializeField] private AnimationCurve _scaleCurve;
        [SerializeField] private AnimationCurve _accelCurve;
        [SerializeField] private float _timeAcceleration = 1f;
        /// <summary>
        /// Offset from the middle item to the first computed value in Play, and the amount the
        /// spawn threshold grows after each pushed value.
        /// </summary>
        [SerializeField] private int _startSteps = 7;

        private List<KfLineItem> _items = new List<KfLineItem>();

        private KfLineDataHolder _dataHolder;
        private float _currentRate = 0f;

        private float _speedRate = 0f;

        private float _nextValueTime = 0;

        private long _lastStateUpdateTime;

        /// <summary>
        /// Multiplier on every item colour, RGB and alpha alike: tweened up to 1 on play and set to
        /// 0 on bet.
        /// </summary>
        private float _currentAlphaRate = 0f;
        
        public KfLineControllerFootball()
        {
            AddAwake(AwakeThis);
            AddStart(Init);
            AddUpdate(UpdateThis);
            AddLoop(UpdateCurrentTime, 0.05f);
        }

        private void AwakeThis()
        {
            _items = new List<KfLineItem>();
            for (int i = 0; i < _count; i++)
            {
                _items.Add(Instantiate(_proto, _container, false));
            }
        }

        public void Init()
        {
            _dataHolder = new KfLineDataHolder();
            
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so x holds the
            // bottom world y and y holds the top.
            Vector3[] corners = new Vector3[4];
            _container.GetWorldCorners(corners);
            _rangePosContainer = new Vector2(corners[0].y, corners[1].y);
            
            // Spreads leftover height evenly between items, e.g. container 500, item 50, eight
            // items gives (500 - 400) / 7 ≈ 14.3; if the items overflow the container, spacing
            // clamps to 0.
            float spacing = Mathf.Max(0, (_container.rect.size.y - _sizeItemY * _items.Count) / (_items.Count - 1));
            float contentHeight = (_sizeItemY * _items.Count + (spacing * (_items.Count - 1))) * _proto.transform.localScale.y;
            // In that example the strip is 500 tall at scale 1, so items span +250 to -250 around
            // the container centre.
            Vector2 range = new Vector2(contentHeight * 0.5f, -contentHeight * 0.5f);
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].name = $"KfProgressItem_{i}";
                _items[i].Init(i, range, (i + 0.5f) / _items.Count, _dataHolder);
            }
            SetPos(_currentRate);
        }

        private void SetPos(float rate)
        {
            _currentRate = rate;
            foreach (var i in _items)
            {
                i.MoveTo(rate);
            }
        }

        #region MINE

        private long _startTime = 0;
        
        private long _currentTime = 0;
        
        private int _nextStepsSpawn = 0;

        /// <summary>
        /// Adds 50 ms per loop tick, matching the 0.05 interval it is registered with, so CalcKf
        /// keeps advancing between server states.
        /// </summary>
        private void UpdateCurrentTime()
        {
            _currentTime += 50;    
        }

        private void UpdateThis()
        {
            if (_speedRate > 0)
            {
                SetPos(_currentRate + (_speedRate * _speedForce * Time.deltaTime));
                SetPosSelected(_targetRocket.position.y);
            }

            if (_startTime <= 0)
                return;
            
            if (_dataHolder.RequestCount < _nextStepsSpawn)
                return;

            // If no Play state arrived within _timeFromLastStateMax ms, the threshold moves by
            // only one and nothing is pushed, so values hold while the server is silent.
            if (_currentTime - _lastStateUpdateTime > _timeFromLastStateMax)
            {
                _nextStepsSpawn += 1;
                return;
            }
            _nextStepsSpawn += _startSteps;
            _dataHolder.SetData(CalcKf(_currentTime));
        }

        private CPath _pathAccel;
        
        private void Play()
        {
            Path = EasingPath.EasingLinear(CPath.Create(), 0.3f, _currentAlphaRate, 1f, f => _currentAlphaRate = f);

            _dataHolder.SetData(-1);
            
            _startTime = StateCurrent.StartTime;
            _currentTime = StateCurrent.CurrentTime;
            _currentRate = 0;
            _speedRate = 1;

            int middleItem = _items.Count / 2;
            
            // Walks from the last item down, switching the holder's value to 100 at the middle
            // index and to CalcKf at middleItem - _startSteps; with 8 items and 7 steps, items 7
            // to 5 get -1, items 4 to 0 get 100 and the CalcKf branch is never reached.
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                var item = _items[i];
                item.ResetItem(0);
                if (i == middleItem)
                {
                    _dataHolder.SetData(100);
                }
                if (i == middleItem - _startSteps)
                {
                    _dataHolder.SetData(CalcKf(_currentTime));
                }
                
                item.SetData(_dataHolder.GetData());
            }

            // With the defaults this is 4 + 7 * 2 = 18.
            _nextStepsSpawn = middleItem + _startSteps * 2;
            
            _pathAccel?.Clear();
            _pathAccel = CreateNewPath(false);
            EasingPath.EasingLinear(_pathAccel, _timeAcceleration, 0f, 1f, f => _speedRate = _accelCurve.Evaluate(f));
        }

        private void Stop()
        {
            _pathAccel?.Clear();
            _pathAccel = CreateNewPath(false);

            EasingPath.EasingCircEaseOut(_pathAccel, 0.5f, _speedRate, 0f, f => _speedRate = f);
            
            _startTime = -1;
            _speedRate = 0;
        }
        #endregion

        private float _multiAccel = 0.05f;
        
        /// <summary>
        /// position is 0 with the rocket at the container top and 1 at the bottom, and dividing by
        /// speed turns it into seconds of lead, so s is elapsed seconds plus that lead; the result
        /// is 100 + _multiAccel * s² * 50, truncated, e.g. s = 10 gives 100 + 0.05 * 100 * 50 =
        /// 350.
        /// </summary>
        private int CalcKf(long time)
        {
            var position = Mathf.InverseLerp(_rangePosContainer.y, _rangePosContainer.x, _targetRocket.position.y);
            
            var offset = position / (_speedRate * _speedForce);
            
            var s = (time - _startTime) / 1000.0 + offset;

            return (int)(100 + _multiAccel * s * s * 100 / 2);
        }
        
        public void SetPosSelected(float posAnchorY)
        {
            foreach (var item in _items)
            {
                // Rate is 1 when the item sits at posAnchorY and falls linearly to 0 at
                // _maxItemDistance, e.g. distance 2 of 5 gives 0.6.
                float rate = Mathf.Clamp01(Mathf.InverseLerp(_maxItemDistance, 0f, Math.Abs(item.RectTransformThis.position.y - posAnchorY)));
                
                Color itemColor = _colorItemsLifetime.Evaluate(rate);
                Color itemExtraAlpha = _extraAlphaGradient.Evaluate(item.CurrentRate % 1);
                
                // Alpha is capped by the extra gradient, which uses only the fractional part of
                // CurrentRate, then the whole colour is scaled by _currentAlphaRate.
                item.SetColor(itemColor.SetA(Mathf.Min(itemColor.a, itemExtraAlpha.a)) * _currentAlphaRate);
                item.SetScale(_scaleCurve.Evaluate(rate) * _scaleRate);
            }
        }

        private Vector2 _rangePosContainer;
        
        protected override void ApplyState(PFootballState state)
        {
            base.ApplyState(state);
            _currentTime = state.CurrentTime;
            if (state.GameState == PEventGameState.Play)
                _lastStateUpdateTime = _currentTime;
        }
        
        protected override void SetBetStatus()
        {
            _nextStepsSpawn = 0;
            // Zero alpha hides every item; the explicit restyle is needed because UpdateThis
            // restyles only while items move.
            _currentAlphaRate = 0;
            SetPosSelected(_targetRocket.position.y);
        }

        protected override void SetPlayStatus()
        {
            _container.gameObject.SetActive(true);
            Play();
        }

        protected override void SetLoseStatus()
        {
            Stop();
        }
    }
}
