/*
 * Shows its GameObject only while the quality level lies inside an optional inclusive range.
 */
using UnityEngine;

namespace RocketFootball.Gameplay.Quality
{
    public class QualitySettingsGOToggler : AQualitySettingsToggler
    {
        [SerializeField] protected bool _checkLowerQuality;
        [SerializeField] protected int _lowerQualityLevel;
        
        [SerializeField] protected bool _checkHigherQuality;
        [SerializeField] protected int _higherQualityLevel;

        public bool CheckLowerQuality => _checkLowerQuality;
        
        public int LowerQualityLevel => _lowerQualityLevel;

        public bool CheckHigherQuality => _checkHigherQuality;
        
        public int HigherQualityLevel => _higherQualityLevel;

        protected override void OnQualityChanged(int previousQualityLevel, int currentQualityLevel)
        {
            // Each bound is inclusive and is skipped when its check flag is off. With lower 1 and
            // higher 3, levels 1 to 3 show and levels 0 and 4 hide. The object keeps its
            // subscription while inactive, since only OnDestroy removes it, so a later quality
            // change can reactivate it.
            var checkLowerAllow = !_checkLowerQuality || currentQualityLevel >= _lowerQualityLevel;
            var checkHigherAllow = !_checkHigherQuality || currentQualityLevel <= _higherQualityLevel;

            gameObject.SetActive(checkLowerAllow && checkHigherAllow);
        }
    }
}
