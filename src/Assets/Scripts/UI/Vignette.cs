/*
 * Scales _scaleObject between a uniform minimum and this object's starting scale according to a
 * stat value. Init checks the range, applies the current value at once and subscribes to changes.
 * It removes the handler before adding it, so calling Init again does not subscribe twice.
 */
using System;
using UnityEngine;

public class Vignette : MonoBehaviour
{
    [SerializeField]
    private GameObject _scaleObject;
    [SerializeField]
    private float _minScaleFactor;
    [Range(0.1f, 1f)]
    [SerializeField]
    private float _lerpSpeed;
    private IStat _changer;
    private Vector2 _valueMinMax;
    private Vector3 _minScale;
    private Vector3 _maxScale;
    private float _smoothFactor = 1f;

    private void Awake()
    {
        // The largest scale is read from this transform, while the scale that gets changed is
        // _scaleObject's.
        _maxScale = transform.localScale;
    }

    public void Init(IStat changer, Vector2 valueMinMax, float curValue)
    {
        if (valueMinMax.x >= valueMinMax.y)
        {
            throw new ArgumentException("Minimum cannot be greater than or equal to maximum.", nameof(valueMinMax));
        }

        _valueMinMax = valueMinMax;

        _changer = changer;

        OnValueChanged(curValue);

        _changer.ValueChanged -= OnValueChanged;
        _changer.ValueChanged += OnValueChanged;
    }

    private void OnDestroy()
    {
        if (_changer != null)
        {
            _changer.ValueChanged -= OnValueChanged;
        }
    }

    private void OnValueChanged(float value)
    {
        CheckValueBounds(value);

        // With the range (0, 100) and a value of 50, the normalised value is 0.5. With
        // _smoothFactor 1 and _lerpSpeed 0.5, the smoothed factor becomes 0.75. A value above the
        // maximum gives a factor above 1, which Vector3.Lerp clamps.
        var normalisedValue = (value - _valueMinMax.x) / (_valueMinMax.y - _valueMinMax.x);

        _smoothFactor = Mathf.Lerp(_smoothFactor, normalisedValue, _lerpSpeed);

        _minScale = Vector3.one * _minScaleFactor;
        _scaleObject.transform.localScale = Vector3.Lerp(_minScale, _maxScale, _smoothFactor);
    }

    private void CheckValueBounds(float value)
    {
        // Only the lower bound is checked, and values above the maximum are allowed.
        if (value < _valueMinMax.x)
        {
            throw new ArgumentOutOfRangeException(nameof(value), "Value cannot be lower than minimum.");
        }
    }
}
