using MasterServerToolkit.MasterServer;
using TMPro;
using UnityEngine;

/// <summary>A dot beside a region's pointer that shows whether the master connection is up.</summary>
public class StatusViewDot : MonoBehaviour
{
    [SerializeField] private TMP_Text _dot;
    [SerializeField] private Color _connectedColor = Color.green;
    [SerializeField] private Color _disconnectedColor = new Color(1f, 0f, 0f);

    public void UpdateView(TMP_Text pointer)
    {
        transform.position = pointer.transform.position;
    }

    private void Update()
    {
        _dot.color = Mst.Connection.IsConnected ? _connectedColor : _disconnectedColor;
    }
}
