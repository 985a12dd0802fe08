/*
 * Animates one float property on the Image's material. Awake builds a path that eases progress
 * from 0 to 1 over _time seconds, maps it through _curve and writes the value lerped between
 * _startValue and _endValue.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using UnityEngine;
using UnityEngine.UI;

namespace RocketFootball.UI.MaterialAnim
{
    [RequireComponent(typeof(Image))]
    public class UIMaterialFloatFieldAnimator : MonoBehaviourPath
    {
        [SerializeField] private float _startValue;
        [SerializeField] private float _endValue;
        [SerializeField] private string _fieldName;
        [SerializeField] private float _time = 1f;
        [SerializeField] private AnimationCurve _curve;
        
        private Image _image;

        private void Awake()
        {
            _image = GetComponent<Image>();
            Path = EasingPath.EasingLinear(new CPath(true), _time, 0f, 1f, progress =>
            {
                // Mathf.Lerp clamps its factor to 0..1, so curve values outside that range stop at
                // the end values. A curve value of 0.5 gives the midpoint.
                float value = _curve.Evaluate(progress);
                SetMaterialValue(Mathf.Lerp(_startValue, _endValue, value));
            });
        }

        private void SetMaterialValue(float value)
        {
            _image.material.SetFloat(_fieldName, value);
        }

    }
}
