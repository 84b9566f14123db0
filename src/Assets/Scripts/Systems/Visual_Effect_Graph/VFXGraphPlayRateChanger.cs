/*
 * Applies a serialized play rate to the VisualEffect on the same object at Start, and every frame
 * in the editor so that edits show at once. OnValidate fills the missing reference.
 */
using UnityEngine;
using UnityEngine.VFX;

[ExecuteInEditMode]
[RequireComponent(typeof(VisualEffect))]
public class VFXGraphPlayRateChanger : MonoBehaviour
{
    [SerializeField]
    private float _playRate;
    [SerializeField]
    private VisualEffect _effect;

    private void OnValidate()
    {
        if (_effect == null)
            _effect = GetComponent<VisualEffect>();
    }

    void Start()
    {
        _effect.playRate = _playRate;
    }

    void Update()
    {
        if (Application.isEditor)
            _effect.playRate = _playRate;
    }
}
