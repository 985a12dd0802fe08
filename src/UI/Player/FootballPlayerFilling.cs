/*
 * Shows the status panel, or panels, that match a player state, with a CanvasGroup fade around
 * each change. SetState picks the first entry in items whose types contain the state. If that
 * entry's list is already current, nothing happens. Otherwise Path is rebuilt as: fade out if
 * something was shown, swap the panels, then fade in if an entry matched. The model's
 * NewBallRingShow flag takes priority over other states. While it is set, other states are only
 * cached, and clearing it reapplies the cached state.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools;
using RocketFootball.Data;
using SolreTec;
using SolreTec.Common.Tools.Indexing;
using UnityEngine;
using UnityEngine.UI;

namespace RocketFootball.UI.Player
{
    public class FootballPlayerFilling : AIndexedBinder, IPlayerStateSubscriber
    {
        [SerializeField] private List<FootballPlayerStatusFillingData> items;

        public AnimationCurve openAnim;
        public AnimationCurve closeAnim;
        public float timeAnim;
        public CanvasGroup alpha;

        [System.Serializable]
        private class FootballPlayerStatusFillingData
        {
            public List<EFootballPlayerStateType> types;
            public GameObject panel;
            public Image image;
            public Color color;

            public void Open()
            {
                panel.SetActive(true);
                image.color = color;
            }
            
            public void Close()
            {
                panel.SetActive(false);
            }
        }

        public void SetState(EFootballPlayerStateType panelType)
        {
            if (panelType != EFootballPlayerStateType.NewBall)
            {
                // The latest non-ball state is remembered so it can return once the ball ring goes
                // away.
                _cachedType = panelType;

                if (_needShowBall)
                {
                    return;    
                }
            }

            // Null when no entry lists the state. In that case every panel is closed and no
            // fade-in follows.
            var typesForShow = items.FirstOrDefault(t => t.types.Contains(panelType))?.types;
            // This compares references, so only the same entry's list counts as unchanged.
            if (_currentTypes == typesForShow)
                return;

            Path = CPath.Create();

            if (_currentTypes != null)
                AnimClose();

            // The panel swap is queued between the close and open easings, so it happens after the
            // fade-out.
            Path.Action(() =>
            {
                OpenPanel(panelType);
            });

            if (typesForShow != null)
                AnimOpen();
            
            _currentTypes = typesForShow;
        }

        /// <summary>
        /// Starts as an empty list rather than null, so the first state change still queues a
        /// fade-out.
        /// </summary>
        private List<EFootballPlayerStateType> _currentTypes = new List<EFootballPlayerStateType>();
        private EFootballPlayerStateType _cachedType;
        private bool _needShowBall;
        
        private void OpenPanel(EFootballPlayerStateType panelType)
        {
            // All panels close first. Then every entry that contains the state opens, so several
            // panels can show at once.
            foreach (var i in items)
            {
                i.Close();
            }

            foreach (var i in items)
            {
                if (i.types.Contains(panelType))
                {
                    i.Open();
                }
            }
        }

        private void AnimOpen()
        {
            EasingPath.EasingLinear(Path, timeAnim, 0f, 1f, f =>
            {
               SetAlpha(openAnim.Evaluate(f));
            });
        }

        private void AnimClose()
        {
            EasingPath.EasingLinear(Path, timeAnim, 0f, 1f, f =>
            {
                SetAlpha(closeAnim.Evaluate(f));
            });
        }
       
        private void SetAlpha(float value)
        {
            alpha.alpha = value;
        }

        protected override void Bind()
        {
            // Listens for changes to this index's NewBallRingShow field. Unbind must use the same
            // key and delegate.
            Model.EventManager.Bind(Constants.OnChanged(Index.Field("NewBallRingShow")),(DEventMethod<bool>) OnNewBallShowChanged);
        }

        protected override void Unbind()
        {
            Model.EventManager.UnBind(Constants.OnChanged(Index.Field("NewBallRingShow")),(DEventMethod<bool>) OnNewBallShowChanged);
        }

        public void OnNewBallShowChanged(bool value)
        {
            _needShowBall = value;

            if (_needShowBall)
            {
                SetState(EFootballPlayerStateType.NewBall);
            }
            else
            {
                // Restores the state cached while the ball ring was shown.
                SetState(_cachedType);
            }
        }
    }
}
