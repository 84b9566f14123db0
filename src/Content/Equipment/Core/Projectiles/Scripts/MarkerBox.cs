/*
 * A member-less component that BuildMarker puts on the marker's PhysicsBox child.
 */
using UnityEngine;

public class MarkerBox : MonoBehaviour
{
}
