/*
 * Base for components that react to Unity's quality level. Awake subscribes and calls the handler
 * once with the current level as both arguments, which applies the initial state; OnDestroy
 * unsubscribes.
 */
using UnityEngine;

namespace RocketFootball.Gameplay.Quality
{
    public abstract class AQualitySettingsToggler : MonoBehaviour
    {
        protected abstract void OnQualityChanged(int previousQualityLevel, int currentQualityLevel);

        protected virtual void Awake()
        {
            QualitySettings.activeQualityLevelChanged += OnQualityChanged;

            var currentQuality = QualitySettings.GetQualityLevel();
            OnQualityChanged(currentQuality, currentQuality);
        }
        
        private void OnDestroy()
        {
            QualitySettings.activeQualityLevelChanged -= OnQualityChanged;
        }
    }
}
