/*
 * A marker skin: its skinned mesh, barrel plug object and animator avatar.
 */
using UnityEngine;

public class MarkerSkinInfo : VisualsInfo
{
    public SkinnedMeshRenderer SMR;
    public GameObject BarrelPlug;
    public Avatar Avatar;
}
