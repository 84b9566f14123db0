/*
 * Describes a room: its name, visibility and type flags, and the game modes it can run.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoomInfo
{
    public string         Name;
    public List<GameModeInfo> ModesInfo = new List<GameModeInfo>();
    public bool           IsPublic;
    public bool           IsQuick;
    public bool           IsCustom = false;

    public RoomInfo(string name, GameModeInfo modeInfo, bool isPublic = true, bool isQuick = false,
        bool isCustom = false)
    {
        Name = name;
        IsQuick = isQuick;
        IsPublic = isPublic;
        IsCustom = isCustom;

        if (modeInfo != null)
        {
            ModesInfo.Add(modeInfo);
        }
        else
        {
            // A null modeInfo leaves ModesInfo null rather than empty.
            ModesInfo = null;
        }
    }
    
    /// <summary>
    /// Uses the given list as is, and IsCustom keeps its default of false.
    /// </summary>
    public RoomInfo(string name, List<GameModeInfo> modesInfo, bool isPublic = true, bool isQuick = false)
    {
        Name = name;
        IsQuick = isQuick;
        IsPublic = isPublic;
        ModesInfo = modesInfo;
    }

    public GameModeInfo RandomMode()
    {
        // The int Random.Range excludes its upper bound, so every mode can be chosen.
        return ModesInfo[Random.Range(0, ModesInfo.Count)];
    }

    public string ModeFilter()
    {
        string filter = string.Empty;
        for (int i = 0; i < ModesInfo.Count; i++)
        {
            filter += $"{ModesInfo[i].Mode};";
        }

        // Drops the trailing separator: modes A and B give "A;B". This needs at least one mode.
        return filter.Substring(0, filter.Length - 1);
    }

    public bool HasRanked()
    {
        for (int i = 0; i < ModesInfo.Count; i++)
        {
            // Returns true as soon as any mode is ranked.
            if (ModesInfo[i].Ranked)
            {
                return true;
            }
        }

        return false;
    }
}
