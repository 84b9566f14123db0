/*
 * Tracks whether the muzzle trigger overlaps environment geometry, blocking shooting while it
 * does, and plays a random shot sound. UpdateCanShootState lets other code override the flag
 * directly.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class Paintball_Barrel : MonoBehaviour
{
    [SerializeField] private Transform _muzzle = null;
    public Transform Muzzle => _muzzle;

    [SerializeField] private ParticleSystem _particles = null;
    public ParticleSystem Particles => _particles;

    [SerializeField] private LayerMask _environment = 0;

    [SerializeField] private AudioSource _audioSource = null;
    [SerializeField] private AudioClip[] _clips = null;

    private bool _canShoot = true;
    public bool CanShoot => _canShoot;

    public void PlayAudio()
    {
        _audioSource.clip = _clips[Random.Range(0, _clips.Length)];
        _audioSource.PlayOneShot(_audioSource.clip);
    }

    private void OnTriggerStay(Collider other)
    {
        if (Utils.HasLayer(_environment, other.gameObject.layer))
        {
            _canShoot = false;
        }
    }

    /// <summary>
    /// If another environment collider still overlaps, the next OnTriggerStay sets the flag back to
    /// false.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (Utils.HasLayer(_environment, other.gameObject.layer))
        {
            _canShoot = true;
        }
    }

    public void UpdateCanShootState(bool state) => _canShoot = state;
}
