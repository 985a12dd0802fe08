/*
 * Holds two optional quality-level checks, a lower bound and a higher bound, as editor-set fields.
 */
using UnityEngine;

namespace RocketFootball.Gameplay.Quality
{
    public class QualitySettingsGOTogglerSelector : MonoBehaviour
    {
        [SerializeField] protected bool _checkLowerQuality;
        [SerializeField] protected int _lowerQualityLevel;
        
        [SerializeField] protected bool _checkHigherQuality;
        [SerializeField] protected int _higherQualityLevel;
    }
}
