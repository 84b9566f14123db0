/*
 * Returns the paintball prefab for a name from the serialized list, taking the first entry whose
 * Name matches. _reference is the result when no entry matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PaintballsTemplates : MonoBehaviour
{
    [SerializeField] private List<Data> _datas = new();
    [SerializeField] private Paintball _reference = null;

    public Paintball GetTemplateByName(string name)
    {
        foreach (Data data in _datas)
        {
            if (data.Name == name)
            {
                return data.Template;
            }
        }

        return _reference;
    }

    [Serializable]
    public struct Data
    {
        public string Name;
        public Paintball Template;
    }
}
