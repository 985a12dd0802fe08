/*
 * Shows a countdown for the remaining round time and opens or closes a skinned timer panel
 * according to the player's state type and the game state. SetSkin picks the first serialized
 * entry whose types include the status, and CheckNeedShow either closes the panel or appends
 * OpenAnim to the shared Path, so for Lose and WinInfo the opening follows a wait queued in
 * SetSkin. OpenAnim applies the entry's font material and background sprite before playing, and
 * the _isOpened flag keeps open and close animations from replaying.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims.AnimCore;
using RocketFootball.Data;
using RocketFootball.UI.State;
using RocketGame.UI;
using ZalmeNo.Internal.Proto.Stellar;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RocketFootball.UI.Player
{
    public class FootballPlayerTimer: AFootballStateBehaviour
    {   
        [SerializeField] private TMP_Text textTimer;
        [SerializeField] private SimpleTimer timer;
        [SerializeField] private List<FootballPlayerTimerData> states;
        [SerializeField] private AxAnim open;
        [SerializeField] private AxAnim close;
        [SerializeField] private AxAnim changeState;
        [SerializeField] private Image bg;

        [System.Serializable]
        private class FootballPlayerTimerData
        {
            public List<EFootballPlayerStateType> types;
            public Material font;
            public Sprite bg;
        }

        public FootballPlayerTimer()
        {
            AddAwake(AwakeThis);
        }
        
        private FootballPlayerTimerData _currentState;
        private EFootballPlayerStateType _currentStatus;
        private bool _isOpened;
        
        private void AwakeThis()
        {
            Path = CPath.Create();
            // A hard close plays the close animation even though nothing is open yet, so the panel
            // starts hidden.
            CloseAnim(true);
        }

        protected override void SetBetStatus()
        {
            // Remaining round time in seconds, e.g. 4500 ms left gives 4.5.
            timer.Play((StateCurrent.EndTime - StateCurrent.CurrentTime) / 1000D);
            CheckNeedShow();
        }

        protected override void SetPlayStatus()
        {
            Stop();
        }

        protected override void SetLoseStatus()
        {
            timer.Play((StateCurrent.EndTime - StateCurrent.CurrentTime) / 1000D);
            CheckNeedShow();
        }

        public void SetSkin(EFootballPlayerStateType statusType)
        {
            // The status is stored before the early return, so later CheckNeedShow calls from bet
            // or lose use it even when the skin entry is unchanged.
            _currentStatus = statusType;
            var state = states.FirstOrDefault(s => s.types.Contains(statusType));
            
            if (state == null || _currentState == state)
                return;
            
            _currentState = state;

            switch (statusType)
            {
                case EFootballPlayerStateType.WinInfo:
                case EFootballPlayerStateType.Lose:
                    Stop();

                    // The panel closes first, and the OpenAnim action that CheckNeedShow appends
                    // to this path runs only after the 1.5 wait.
                    Path = CPath.Create().Wait(1.5f);
                    break;
            }
            
            CheckNeedShow();
        }

        private void CheckNeedShow()
        {
            if (_currentState == null)
                return;
            
            switch (_currentStatus)
            {
                case EFootballPlayerStateType.Empty: 
                case EFootballPlayerStateType.Ready: 
                case EFootballPlayerStateType.Play:
                case EFootballPlayerStateType.Win:
                case EFootballPlayerStateType.Jp:
                    Stop();
                    break;
                case EFootballPlayerStateType.WaitPlay:
                case EFootballPlayerStateType.Lose:
                case EFootballPlayerStateType.WinInfo:
                    (Path ?? (Path = CPath.Create())).Action(OpenAnim);
                    break;
            }
        }

        private void Stop()
        {
            CloseAnim();
        }

        private void OpenAnim()
        {
            // Never opens during active play, even when a delayed action fires late.
            if (_isOpened || StateCurrent.GameState == PEventGameState.Play)
                return;
            
            textTimer.fontMaterial = _currentState.font;
            bg.sprite = _currentState.bg;
            
            _isOpened = true;
            open.Play();
        }

        private void CloseAnim(bool hard = false)
        {
            // Without hard, closing a panel that is already closed does nothing.
            if (!_isOpened && !hard)
                return;
            
            _isOpened = false;
            close.Play();
        }
    }
}
