/*
 * Picks the Volume profile on this object by the current quality level: the first entry with a
 * matching level, or the default profile when none match.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace RocketFootball.Gameplay.Quality
{
    /// <summary>
    /// RequireComponent makes sure the Volume read in Awake exists on this object.
    /// </summary>
    [RequireComponent(typeof(Volume))]
    public class QualitySettingsVolumeToggler : AQualitySettingsToggler
    {
        [Serializable]
        private struct VolumeOptions
        {
            public int QualityLevel;
            public VolumeProfile VolumeProfile;
        }
        
        [SerializeField] private VolumeProfile _defaultProfile; 
        [SerializeField] private VolumeOptions[] _qualityVolumes;
        
        private Volume _volume;

        protected override void Awake()
        {
            // The Volume is cached before base.Awake runs, so it is already set when the base
            // class starts its own setup.
            _volume = this.GetComponent<Volume>();
            
            base.Awake();
        }

        protected override void OnQualityChanged(int previousQualityLevel, int currentQualityLevel)
        {
            // Entries are searched in order, so when two entries share a level the earlier one
            // wins.
            for (int i = 0; i < _qualityVolumes.Length; i++)
            {
                if (_qualityVolumes[i].QualityLevel == currentQualityLevel)
                {
                    _volume.profile = _qualityVolumes[i].VolumeProfile;
                    return;
                }
            }

            _volume.profile = _defaultProfile;
        }
    }
}
