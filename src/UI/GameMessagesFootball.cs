/*
 * Rotates through the "Messages" list from the model, advancing one entry each time betting opens.
 * The list is reloaded on the "OnMessagesChanged" event without resetting the index. A change
 * plays the close animation, waits for its length, then sets the new text and plays the open
 * animation. BetState plays or stops the bet-state animations only when its value actually flips.
 */
using System.Collections.Generic;
using RocketFootball.UI.State;
using RocketGame.PilotCommon.UI;
using RocketGame.UI;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Anims.AnimCore;
using UnityEngine;

namespace RocketFootball.UI
{
    public class GameMessagesFootball : AFootballStateBehaviour
    {
        [SerializeField] private TextSizeTools _tMessage;
        [SerializeField] private AxAnimBlend _openAnim, _closeAnim;
        [SerializeField] private AxAnim _betStateAnim, _betStateAnimClose;
        [SerializeField] private List<GameObject> _enableGo;

        private string _targetText;
        private bool _betState;
        /// <summary>
        /// Starts at -1 so the first advance shows entry 0.
        /// </summary>
        private int _currentMessageIndex = -1;
        private List<string> _messages = new List<string>();

        private bool BetState
        {
            get => _betState;
            set
            {
                if (value != _betState)
                {
                    if (value)
                    {
                        _betStateAnim.Play();
                        // The close animation is optional; only it is null-checked.
                        if (_betStateAnimClose != null) _betStateAnimClose.Stop();
                    }
                    else
                    {
                        if (_betStateAnimClose != null) _betStateAnimClose.Play();
                        _betStateAnim.Stop();
                    }
                    _betState = value;
                }
            }
        }
        
        public GameMessagesFootball()
        {
            AddStart(StartThis);
        }

        private void StartThis()
        {
            // The list is loaded before the first advance, and the binding added afterwards covers
            // later updates.
            OnMessagesChanged();
            SetNextMessage();
            AutoBind("OnMessagesChanged", OnMessagesChanged);
        }

        private void OnMessagesChanged()
        {
            _messages = Model.GetList<string>("Messages", new List<string>());
        }
        
        private void SetNextMessage()
        {
            // With no messages the linked objects are hidden and the index is left untouched.
            if (_messages.Count == 0)
            {
                SetActiveGo(false);
                _tMessage.SetText("");
                return;
            }

            SetActiveGo(true);
            _currentMessageIndex++;
            // Wraps to the start and also recovers when the list has shrunk: index 4 with two
            // messages becomes 5, then 0.
            if (_currentMessageIndex >= _messages.Count)
                _currentMessageIndex = 0;

            // A repeated text, such as a one-entry list, skips the close and open animations.
            if (_targetText != _messages[_currentMessageIndex])
                ChangeMessage(_messages[_currentMessageIndex]);
        }

        private void ChangeMessage(string newMsg)
        {
            _closeAnim.Play();
            _targetText = newMsg;
            Path = CPath.Create().Wait(_closeAnim.Time).Action(() =>
            {
                // The field is read when the action runs, so the most recently requested text is
                // shown.
                _tMessage.SetText(_targetText);
                _openAnim.Play();
            });
        }

        protected override void SetBetStatus()
        {
            SetNextMessage();
            BetState = true;
        }

        protected override void SetPlayStatus()
        {
            BetState = false;
        }

        protected override void SetLoseStatus()
        {
            BetState = false;
        }

        private void SetActiveGo(bool status)
        {
            foreach (var go in _enableGo)
            {
                go.SetActive(status);
            }
        }
    }
}
