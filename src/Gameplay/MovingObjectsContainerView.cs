/*
 * Scrolls a ring of equal-length chunks along local Z so they appear endless while the character
 * moves. Bound events toggle movement, and SetProgress reads the speed from a curve. The per-frame
 * update advances a distance that wraps at the total length of all chunks, then repositions every
 * chunk.
 */
using org.ElvoMex.Core;
using UnityEngine;

namespace RocketFootball.Gameplay
{
    public class MovingObjectsContainerView : Binder, IObjectProgressOnly
    {
        [SerializeField] protected float _speedMultiplier = 5f;
        [SerializeField] protected AnimationCurve _speedCurve;

        [SerializeField] private Transform[] _movingObjects;

        [Header("Options")] 
        [SerializeField] protected float _startProgress = 3f;
        
        [SerializeField] protected float _movingObjectSize = 15f;
        
        [SerializeField] private float _currentProgress;
        
        private float _speed;
        private bool _needMove;
        
        /// <summary>
        /// Total loop length; for example, 4 chunks of size 15 give 60.
        /// </summary>
        private float MaxChunkPos => (_movingObjects?.Length ?? 0) * _movingObjectSize;
        
        public MovingObjectsContainerView()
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
            if (!_needMove || _speed <= 0)
            {
                return;
            }
            
            var speedDelta = _speed * _speedMultiplier * Time.deltaTime;
            _currentProgress += speedDelta;
            _currentProgress %= MaxChunkPos;
            
            UpdateChunksPositions();
        }

        private void UpdateChunksPositions()
        {
            // Adding _startProgress after the wrap can push the value past MaxChunkPos, which is
            // why the chunk indices below are reduced modulo the chunk count.
            var adjustedProgress = _currentProgress + _startProgress;

            // Determine the starting chunk index
            int startChunkIndex = Mathf.FloorToInt(adjustedProgress / _movingObjectSize);
            int totalChunks = _movingObjects.Length;
            var aheadChunkCount = totalChunks - 1;
            // Worked example with 4 chunks of size 15, _currentProgress 20 and _startProgress 3.
            // The adjusted value is 23, which gives a start index of 1 and a startZPosition of -8,
            // so chunks 1, 2 and 3 sit at -8, 7 and 22.
            float startZPosition = -(adjustedProgress - startChunkIndex * _movingObjectSize);

            // Update the positions of the visible chunks
            for (int i = 0; i < aheadChunkCount; i++)
            {
                int chunkIndex = (startChunkIndex + i) % totalChunks; // Wrap-around using modulo
                _movingObjects[chunkIndex].localPosition = new Vector3(0, 0, startZPosition + i * _movingObjectSize);
            }
            
            // The one remaining chunk is index 0 in that example, and it is parked one chunk
            // length behind the first chunk, at -23.
            int lastChunkIndex = (startChunkIndex + aheadChunkCount) % totalChunks;
            _movingObjects[lastChunkIndex].localPosition = new Vector3(0, 0, startZPosition - _movingObjectSize);
        }
    }
}
