using UnityEngine;

public class PlayerMover : MonoBehaviour
{
    [SerializeField] private float _maxSpeed = 4f;

    public Vector3 pullVelocity;

    public float MaxSpeed => _maxSpeed;
}
