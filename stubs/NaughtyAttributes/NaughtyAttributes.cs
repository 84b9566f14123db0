// Stand-in for NaughtyAttributes: inspector attributes, which change nothing at run time.
using UnityEngine;

namespace NaughtyAttributes
{
    public class ExpandableAttribute : PropertyAttribute
    {
    }
}
