/*
 * Looks up the Player on this object or a parent on every read.
 */
using UnityEngine;

public class HandController : MonoBehaviour
{
    public Player Player => GetComponentInParent<Player>();
}
