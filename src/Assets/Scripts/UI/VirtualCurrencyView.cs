/*
 * Shows one Xsolla virtual currency balance by replacing a placeholder symbol in the text's
 * starting template. Start stores the template, subscribes to Auth login and logout events, and
 * then either shows the login-required message or starts the refresh timer. Every _refreshDelay
 * seconds, Update requests all balances. The success callback writes the amount of the entry whose
 * sku matches _sku. Errors go to TokenAutoRefresher.Check, which receives a logging callback and a
 * callback that calls RefreshBalance again.
 */
using System;
using TMPro;
using UnityEngine;
using Xsolla.Core;
using Xsolla.Inventory;

public class VirtualCurrencyView : MonoBehaviour
{
    [SerializeField] private string _sku;
    [SerializeField] private TMP_Text _view;
    [SerializeField] private string _symbolToReplace;
    [SerializeField] private string _loginRequiredMsg;
    [SerializeField, SnapRange(1f, 30f, .5f)] private float _refreshDelay;

    private const string _logStart = "[VirtualCurrencyView]";
    private string _startText;
    private bool _timerActive = false;
    private float _timePassed = 0f;

    #region unity
    private void Start()
    {
        // Every later replacement starts from this untouched template, so the placeholder is never
        // lost.
        _startText = _view.text;

        if (Auth.Instance != null)
        {
            Auth.Instance.LoginFinished += OnLoginFinished;
            Auth.Instance.LogoutHappened += OnLogoutHappened;
        }

        if (!Auth.ExistsAndLoggedIn)
        {
            OnLogoutHappened();
            return;
        }

        _timerActive = true;
    }

    private void OnDestroy()
    {
        if (Auth.Instance != null)
        {
            Auth.Instance.LoginFinished -= OnLoginFinished;
            Auth.Instance.LogoutHappened -= OnLogoutHappened;
        }
    }
    #endregion

    private void OnLoginFinished()
    {
        _view.text = _startText;
        _timerActive = true;
        _timePassed = 0f;
    }

    private void OnLogoutHappened()
    {
        _view.text = _startText.Replace(_symbolToReplace, _loginRequiredMsg);
        _timerActive = false;
        _timePassed = 0f;
    }

    private void Update()
    {
        if (!_timerActive)
            return;

        // The first request is sent only after one full delay has passed, not on Start. With a
        // delay of 5, the request goes out on the first frame where the accumulated time reaches
        // 5, and that frame adds no delta.
        if (_timePassed >= _refreshDelay)
        {
            _timePassed = 0f;
            RefreshBalance();
        }
        else
        {
            _timePassed += Time.deltaTime;
        }
    }

    private void RefreshBalance()
    {
        XsollaInventory.GetVirtualCurrencyBalance(GetVirtualCurrency, (error) =>
        {
            TokenAutoRefresher.Check(error, (error) =>
            {
                Logger.LogError($"{_logStart} {error}", this);
            }, () =>
            {
                RefreshBalance();
            });
        });
    }

    private void GetVirtualCurrency(VirtualCurrencyBalances allCurrencies)
    {
        VirtualCurrencyBalance currency = null;
        // The first entry with a matching sku is used. If none matches, the message is logged and
        // the text is left unchanged.
        for (int i = 0; i < allCurrencies.items.Length; i++)
        {
            if (allCurrencies.items[i].sku == _sku)
            {
                currency = allCurrencies.items[i];
                break;
            }
        }

        if (currency == null)
        {
            Logger.Log($"{_logStart} There is no currency with sku {_sku}!");
            return;
        }

        UpdateView(currency);
    }

    private void UpdateView(VirtualCurrencyBalance balance)
    {
        // Replace swaps every occurrence of the placeholder in the template.
        _view.text = _startText.Replace(_symbolToReplace, balance.amount.ToString());
    }
}
