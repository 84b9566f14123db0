/*
 * A component with no members; adding it only tags the object with this type.
 */
using UnityEngine;

public class InteractableVelocityMover : MonoBehaviour
{
}
