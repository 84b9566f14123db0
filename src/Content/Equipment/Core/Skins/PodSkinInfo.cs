/*
 * A pod skin: its two particle systems, balls model and animator avatar.
 */
using UnityEngine;

public class PodSkinInfo : VisualsInfo
{
    public ParticleSystem Particles;
    public ParticleSystem NetworkParticles;
    public GameObject BallsModel;
    public Avatar Avatar;
}
