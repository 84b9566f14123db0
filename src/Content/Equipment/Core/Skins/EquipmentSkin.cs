using UnityEngine;

public class EquipmentSkin : MonoBehaviour
{
    [SerializeField] private bool _presetSkin;
    [SerializeField] private VisualsInfo _skin;

    /// <summary>The equipment shows a preset skin and is not used in play.</summary>
    public bool PresetSkin => _presetSkin;

    private void Start()
    {
        if (_skin != null)
        {
            GetComponent<IVisualsUpdatable>().UpdateVisualsInfo(_skin);
        }
    }
}
