/*
 * Integer resource that raises Changed with the previous and new amount whenever the amount
 * actually changes.
 */
using UnityEngine;
using UnityEngine.Events;

public class ResourceInt : IResource
{
    private int _amount;

    public event UnityAction<int, int> Changed;

    public ResourceType Type { get; }

    public int Amount
    {
        get => _amount;
        set
        {
            // Assigning the same value raises no event.
            if (_amount == value)
            {
                return;
            }

            int previous = _amount;
            _amount = value;
            Changed?.Invoke(previous, _amount);
        }
    }


    public ResourceInt(ResourceType type, int amount = 0)
    {
        Type = type;
        // Goes through the setter, but nothing can be subscribed yet, and an amount of 0 equals
        // the default, so it changes nothing.
        Amount = amount;
    }
}
