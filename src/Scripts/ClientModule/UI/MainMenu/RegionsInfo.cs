/*
 * An asset listing RegionInfo assets; the list starts empty rather than null.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewRegions", menuName = "SO/RegionsInfo", order = 51)]
public class RegionsInfo : ScriptableObject
{
    public List<RegionInfo> Regions = new List<RegionInfo>();
}
