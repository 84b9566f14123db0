/*
 * An asset with one region's Name and Ip strings, made from the SO menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewRegion", menuName = "SO/RegionInfo", order = 51)]
public class RegionInfo : ScriptableObject
{
    public string Name;
    public string Ip;
}
