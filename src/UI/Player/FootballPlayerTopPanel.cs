/*
 * Shows at most one top panel matching the player's state type, sequencing a collapse, the panel
 * swap and an expand on one fresh Path by animating the container's Y scale through the close and
 * open curves. An Empty state skips the expand, and leaving Empty skips the collapse.
 */
using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Utils;
using RocketFootball.Data;
using UnityEngine;

namespace RocketFootball.UI.Player
{
    public class FootballPlayerTopPanel: MonoBehaviourTool,IPlayerStateSubscriber
    {
        [SerializeField] private List<FootballPlayerTopPanelItem> panels;

        [System.Serializable]
        private class FootballPlayerTopPanelItem
        {
            public EFootballPlayerStateType panelType;
            public GameObject panel;
        }
        
        public GameObject topPanelContainer;
        
        public AnimationCurve openAnim;
        public AnimationCurve closeAnim;
        public float timeAnim;

        public FootballPlayerTopPanel()
        {
            AddAwake(AwakeThis);
        }

        private EFootballPlayerStateType _currentTopPanel;
        
        private void AwakeThis()
        {
            // Starts at the end value of the close curve, so the container begins collapsed.
            SetScaleY(closeAnim.Evaluate(1f));
        }

        public void SetState(EFootballPlayerStateType panelType)
        {
            if (panelType == _currentTopPanel)
                return;

            Path = CPath.Create();
            
            if (_currentTopPanel != EFootballPlayerStateType.Empty)
                AnimClose();

            Path.Action(() =>
            {
                OpenPanel(panelType);
            });

            if (panelType != EFootballPlayerStateType.Empty)
                AnimOpen();
            
            // Stored at once, so a call during the animation compares against the new target
            // rather than the visible panel.
            _currentTopPanel = panelType;
        }

        private void OpenPanel(EFootballPlayerStateType panelType)
        {
            foreach (var i in panels)
            {
                i.panel.SetActive(i.panelType == panelType);
            }
        }

        private void AnimOpen()
        {
            EasingPath.EasingLinear(Path, timeAnim, 0f, 1f, f =>
            {
                SetScaleY(openAnim.Evaluate(f));
            });
        }

        private void AnimClose()
        {
            EasingPath.EasingLinear(Path, timeAnim, 0f, 1f, f =>
            {
                SetScaleY(closeAnim.Evaluate(f));
            });
        }
       
        private void SetScaleY(float value)
        {
            // Only Y comes from the curve; the other axes come from this object's own scale, not
            // the container's.
            topPanelContainer.transform.localScale = transform.localScale.SetY(value);
        }
    }
}
