/*
 * Drives a UI element through the football round phases, using each PFootballState it is bound to.
 * Every state is stored and passed to ApplyState, but the phase handlers run only when the game
 * state changes to a new nonzero value. A Bet phase can schedule an early switch to the play view.
 * A later Play state then skips SetPlayStatus if that switch already ran.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;

namespace RocketFootball.UI.State
{
    public abstract class AFootballStateBehaviour : Binder
    {
        /// <summary>
        /// When set, a Bet phase schedules SetPlayStatus before the server reports Play.
        /// </summary>
        [SerializeField] private bool _hardSetPlayAfterBet;
        [SerializeField] private float _hardSetPlayAfterBetTimeRate = 0.99f;
        
        private PEventGameState _status;
        private PFootballState _stateCurrent;
        private CPath _pathBetToPlay;
        private bool _isPlaying;

        protected PFootballState StateCurrent => _stateCurrent;

        protected abstract void SetBetStatus();
        protected abstract void SetPlayStatus();
        protected abstract void SetLoseStatus();
        protected virtual void ApplyState(PFootballState state)
        {
        }

        protected virtual void PreApplyStatus(PEventGameState gameStatus)
        {
            
        }

        protected override void BindOnStart()
        {
            base .BindOnStart();
            AutoBind<PFootballState>("OnStateChanged", OnStateChanged);
        }

        protected void OnStateChanged(PFootballState state)
        {
            _stateCurrent = state;
            ApplyState(state);

            // A repeated game state or the zero value stops here, so the phase handlers below run
            // once per transition.
            if (_status == state.GameState || state.GameState == 0)
                return;

            _status = state.GameState;

            PreApplyStatus(state.GameState);
            
            _pathBetToPlay?.Clear();
            
            // Resetting outside Play lets the next Play state call SetPlayStatus, unless an early
            // switch scheduled in the preceding Bet phase has already set the flag.
            if (state.GameState != PEventGameState.Play) _isPlaying = false;
            
            switch (state.GameState)
            {
                case PEventGameState.Bet:
                    SetBetStatus();
                    if (_hardSetPlayAfterBet)
                    {
                        // The delay is the remaining time divided by 1000 and scaled by the rate:
                        // with EndTime 10000 past CurrentTime and the default 0.99, the wait is
                        // 9.9.
                        _pathBetToPlay = CreateNewPath()
                            .Wait((state.EndTime - state.CurrentTime) / 1000f * _hardSetPlayAfterBetTimeRate)
                            .Action(() =>
                            {
                                _isPlaying = true;
                                SetPlayStatus();
                            });
                    }
                    break;
                case PEventGameState.Play:
                    if (!_isPlaying)
                        SetPlayStatus();
                    break;
                case PEventGameState.Win:
                    SetLoseStatus();
                    break;
                default:
                    Log.Error("Error: ArgumentOutOfRangeException = " + _status);
                    break;
            }
        }
    }
}
