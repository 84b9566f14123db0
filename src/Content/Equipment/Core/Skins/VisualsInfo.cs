using UnityEngine;

/// <summary>A skin's model, which an EquipmentSkin hands to the equipment that wears it.</summary>
public class VisualsInfo : MonoBehaviour
{
}
