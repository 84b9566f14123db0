/*
 * Main-menu control that cycles through the configured master-server regions and reconnects to the
 * chosen one after a delay. Start restores the saved region name, falling back to index 0. If the
 * client is already connected, it only shows that region; otherwise it switches to it. Each switch
 * stops the current connection and refreshes the label and pointer highlight. Update then counts
 * up to _switchDelay before it connects and saves the region name. Submitting a community IP skips
 * the delay, clears the highlight and connects straight to that address.
 */
using System.Collections.Generic;
using DG.Tweening;
using MasterServerToolkit.MasterServer;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class RegionSwitcher : MonoBehaviour
{
    #region Inspector

    [Expandable]
    [SerializeField] private RegionsInfo _regions;
    [SerializeField] private InputActionAsset _xri;
    [SerializeField] private TMP_Text _regionView;
    [SerializeField] private List<TMP_Text> _regionPointers = new List<TMP_Text>();
    [SerializeField] private StatusViewDot _statusView;
    [SerializeField] private float _switchDelay;
    [SerializeField] private float _switchAnimDuration;
    [SerializeField] private float _switchScaleMultiplier;
    [SerializeField] private AnimationCurve _switchCurve;
    [SerializeField] private TMP_InputField _communityIp;

    #endregion

    private int _curId;
    private RegionInfo _currentRegion;
    private float _switchPassedTime;
    private bool _switchInProgress;
    private Color _pointersStartColor;

    private ClientToMasterConnector Connector => ClientMasterInteractor.Instance.Connector;

    private void Awake()
    {
        // Needs at least one pointer; its color becomes the unhighlighted color for every pointer.
        _pointersStartColor = _regionPointers[0].color;
        _xri.Enable();
    }

    private void Start()
    {
        _communityIp.onSubmit.AddListener(OnCommunityIpSubmitHappened);
        _curId = 0;
        if (DataSerializer.TryLoadValue(GeneralSettings.RegionName, out string regionName))
        {
            // If the saved name matches no region, _curId stays 0.
            for (int i = 0; i < _regions.Regions.Count; i++)
            {
                if (_regions.Regions[i].Name != regionName)
                {
                    continue;
                }

                _curId = i;
                break;
            }
        }

        if (ClientMasterInteractor.Instance != null &&
            Connector.Connection.IsConnected)
        {
            // Already connected, so only the view is refreshed and no reconnect starts;
            // _currentRegion stays unset here.
            UpdateView(_regions.Regions[_curId]);
        }
        else
        {
            SetCurrentRegion(_regions.Regions[_curId]);
        }
    }

    private void OnDestroy()
    {
        _communityIp.onSubmit.RemoveListener(OnCommunityIpSubmitHappened);
    }

    public void OnActionTriggered()
    {
        _curId++;
        // Wraps around: with 3 regions, index 2 steps back to 0.
        if (_curId >= _regions.Regions.Count)
        {
            _curId = 0;
        }

        SetCurrentRegion(_regions.Regions[_curId]);
    }

    private void SetCurrentRegion(RegionInfo value)
    {
        // Picking the same RegionInfo again does not restart the connection process.
        if (value == _currentRegion)
        {
            return;
        }

        _currentRegion = value;
        OnRegionChanged();
    }

    private void OnRegionChanged()
    {
        StopConnection();
        _switchPassedTime = 0f;
        _switchInProgress = true;
        UpdateView(_currentRegion);
    }

    private void Update()
    {
        if (!_switchInProgress)
        {
            return;
        }

        // The check runs before the increment, so with a delay of 0 the connection starts on the
        // first Update after the switch.
        if (_switchPassedTime >= _switchDelay)
        {
            _switchPassedTime = 0f;
            _switchInProgress = false;
            Connect(_currentRegion.Ip);
        }

        _switchPassedTime += Time.deltaTime;
    }

    private void StopConnection()
    {
        Connector.StopConnectionProcess();
    }

    private void Connect(string ip)
    {
        int port = Connector.ServerPort;

        Connector.SetIpAddress(ip);
        Connector.StartConnection(ip, port, 5);
        // Saves the name at _curId, not the ip argument, so a community IP connection still
        // records the last selected region.
        DataSerializer.Save(GeneralSettings.RegionName, _regions.Regions[_curId].Name);
    }

    private void OnCommunityIpSubmitHappened(string ip)
    {
        Utils.WaitOneFrame(() =>
        {
            StopConnection();
            _switchInProgress = false;
            // -1 matches no pointer index, so every pointer reverts to the start color.
            UpdateRegionPointers(-1);
            Connect(ip);
        });
    }

    private void UpdateView(RegionInfo info)
    {
        _regionView.text = info.Name;
        UpdateRegionPointers(_curId);
    }

    private void UpdateRegionPointers(int curId)
    {
        for (int i = 0; i < _regionPointers.Count; i++)
        {
            Color color = _pointersStartColor;
            if (curId == i)
            {
                _statusView.UpdateView(_regionPointers[i]);
                color = Color.green;

                Vector3 originalScale = _regionPointers[i].transform.localScale;
                // The pointer pops to the scaled size and then tweens back to its current scale
                // along _switchCurve.
                _regionPointers[i].transform.localScale = originalScale * _switchScaleMultiplier;
                _regionPointers[i].transform.DOScale(originalScale, _switchAnimDuration)
                                  .SetEase(_switchCurve);
            }

            _regionPointers[i].color = color;
        }
    }
}
