/*
 * A loader fill ball: FillAmount stays 0 until Init sets it, and Awake caches the Rigidbody that
 * RequireComponent guarantees.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class FillBall : MonoBehaviour
{
    private Rigidbody _rigidbody;
    private int _fillAmount;

    public int FillAmount => _fillAmount;
    public Rigidbody Rigidbody => _rigidbody;

    private void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
    }

    public void Init(int fillAmount)
    {
        _fillAmount = fillAmount;
    }
}
