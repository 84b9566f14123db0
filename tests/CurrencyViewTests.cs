/*
 * Tests VirtualCurrencyView against the in-process Xsolla backend. Each test registers user ann
 * and attaches a view to a text reading "Balance: #" with a refresh delay of 1. It then signs in
 * or out through Auth, steps the loop and reads which string replaced "#".
 */
using TMPro;
using UnityEngine;
using Xsolla.Core;
using Xunit;

public class CurrencyViewTests : EngineTest
{
    private readonly string _userId;
    private readonly Auth _auth;

    public CurrencyViewTests()
    {
        _userId = XsollaBackend.AddUser("ann", "secret", "Ann");
        _auth = Make<Auth>();
    }

    private static TMP_Text View(string sku)
    {
        TMP_Text text = Make<TMP_Text>();
        text.text = "Balance: #";
        text.gameObject.AddComponent<VirtualCurrencyView>().Set("_sku", sku).Set("_view", text).Set("_symbolToReplace", "#")
            .Set("_loginRequiredMsg", "sign in").Set("_refreshDelay", 1f);
        return text;
    }

    [Fact]
    public void ShowsTheBalanceWhileSignedInAndAskToSignInOtherwise()
    {
        TMP_Text view = View("coins");
        EngineLoop.Step();
        Assert.Equal("Balance: sign in", view.text);

        XsollaBackend.SetBalance(_userId, "coins", 42);
        _auth.SignIn("ann", "secret");
        // Signing in alone leaves the text as it was; the balance of 42 appears only after the
        // view's next refresh within 60 frames.
        Assert.Equal("Balance: #", view.text);
        EngineLoop.Step(60);
        Assert.Equal("Balance: 42", view.text);

        _auth.SignOut();
        XsollaBackend.SetBalance(_userId, "coins", 50);
        EngineLoop.Step(60);
        Assert.Equal("Balance: sign in", view.text);
    }

    [Fact]
    public void UnheldSkuLeavesTheTextAndAnExpiredTokenIsRefreshed()
    {
        XsollaBackend.SetBalance(_userId, "coins", 42);
        _auth.SignIn("ann", "secret");
        TMP_Text gems = View("gems");
        TMP_Text coins = View("coins");
        XsollaBackend.ExpireTokens();

        EngineLoop.Step(60);

        // A sku with no balance leaves the placeholder untouched, and the expired token does not
        // stop coins from showing 42.
        Assert.Equal("Balance: #", gems.text);
        Assert.Equal("Balance: 42", coins.text);
    }
}
