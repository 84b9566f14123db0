/*
 * Stat stores a float and raises ValueChanged, with the new value, only when a set actually
 * changes it.
 */
using UnityEngine.Events;

public interface IStat
{
    event UnityAction<float> ValueChanged;
}

public class Stat : IStat
{
    private float _value;

    public event UnityAction<float> ValueChanged;

    public Stat(float value = 0f)
    {
        _value = value;
    }

    public float Value
    {
        get => _value;
        set
        {
            // Exact float comparison: setting 2f over a stored 2f stays silent.
            if (_value == value)
            {
                return;
            }

            _value = value;
            ValueChanged?.Invoke(_value);
        }
    }
}
