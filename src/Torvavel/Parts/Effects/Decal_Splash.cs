/*
 * Points the object along the given normal, then plays either the player splash or the surface
 * splash.
 */
using UnityEngine;

public class Decal_Splash : MonoBehaviour
{
    [SerializeField] private ParticleSystem _splash;
    [SerializeField] private ParticleSystem _playerSplash;

    public void PlaySplash(Vector3 normal, bool onPlayer)
    {
        transform.forward = normal;
        (onPlayer ? _playerSplash : _splash).Play();
    }
}
