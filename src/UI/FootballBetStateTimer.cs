/*
 * Shows a countdown while betting is open and hides it once play or a loss starts. Open sets full
 * alpha, plays the open animation, starts the timer from the remaining milliseconds and schedules
 * a quadratic fade with an automatic Close near the deadline. Close plays the close animation and,
 * through _pathStop, stops the timer shortly after the fade time. _isOpened keeps repeated status
 * calls from replaying either animation.
 */
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims.AnimCore;
using RocketFootball.UI.State;
using UnityEngine;

namespace RocketFootball.UI
{
    public class FootballBetStateTimer : AFootballStateBehaviour
    {
        [SerializeField] private RocketGame.UI.SimpleTimer timer;
        [SerializeField] private AxAnim open, close;
        [SerializeField] private CanvasGroup alpha;
        [SerializeField] private float timeAddToClose = 0.2f;
        [SerializeField] private float timeStartDisableAlpha = 1f;

        private CPath _pathStop;
        private bool _isOpened;
        
        public FootballBetStateTimer() => AddStart(StartThis);

        private void StartThis()
        {
            // The hard flag lets this run even though nothing was opened yet, so the panel starts
            // in its closed state.
            Close(true);
        }

        protected override void SetBetStatus()
        {
            Open();
        }

        protected override void SetPlayStatus()
        {
            Close();
        }

        protected override void SetLoseStatus()
        {
            // Zeroing alpha first makes the panel vanish at once on a loss instead of waiting for
            // the close animation.
            alpha.alpha = 0;
            Close();
        }

        private void Open()
        {
            if (_isOpened) return;
            alpha.alpha = 1;
            _isOpened = true;
            close.Stop();
            open.Play();
            StartTimer();
        }

        private void StartTimer()
        {
            // Example with the defaults: 5000 ms left gives 5 s, and the wait before Close is
            // max(0.1, 5 - 1 + 0.2) = 4.2 s; with 0.5 s left the formula gives -0.3, so the 0.1 s
            // floor applies.
            float timeLeft = (StateCurrent.EndTime - StateCurrent.CurrentTime) / 1000f;
            timer.Play(timeLeft);
            
            // Cancelling a stop left pending by an earlier Close keeps it from halting the timer
            // that was just started.
            _pathStop?.Clear();
            Path = EasingPath.EasingQuadEaseIn(CPath.Create()
                    .Wait(Mathf.Max(0.1f, timeLeft - timeStartDisableAlpha + timeAddToClose))
                    .Action(() =>
                    {
                        Close();
                    })
                , timeStartDisableAlpha, 1f, 0,
                (f) =>
                {
                    alpha.alpha = f;
                });
        }

        private void Close(bool hard = false)
        {
            if (!_isOpened && !hard) return;

            Path = null;
            _isOpened = false;
            open.Stop();
            close.Play();
            // Only one delayed stop is kept; a newer Close replaces the older one.
            _pathStop?.Clear();
            _pathStop = CreateNewPath()
                .Wait(timeStartDisableAlpha + 0.1f)
                .Action(timer.Stop);
        }
    }
}
