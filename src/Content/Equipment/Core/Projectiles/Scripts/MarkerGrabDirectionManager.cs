/*
 * A member-less component that BuildMarker adds to the marker root.
 */
using UnityEngine;

public class MarkerGrabDirectionManager : MonoBehaviour
{
}
