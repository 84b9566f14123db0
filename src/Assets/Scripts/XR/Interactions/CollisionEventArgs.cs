/*
 * Carries one Collision as the payload of collision events.
 */
using UnityEngine;

public class CollisionEventArgs
{
    public CollisionEventArgs(Collision collision)
    {
        Collision = collision;
    }

    public Collision Collision { get; }
}
