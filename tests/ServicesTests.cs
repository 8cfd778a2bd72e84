// The ads, in-app store, cars and mobile input jobs (M8, C4, G11, the ads parts of G5, G10 and G12,
// the mobile branches of G2 and G9), run through the scenes as the start builds them.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class ServicesTests : IDisposable
{
    readonly string prefs = Path.Combine(Path.GetTempPath(), "services-" + Guid.NewGuid() + ".json");
    public ServicesTests() => PlayerPrefs.FilePath = prefs;
    public void Dispose() => File.Delete(prefs);

    void OpenMenu()
    {
        Session.Start(prefs);
        SceneManager.LoadScene("Menu");
        EngineHost.Run(1);
    }
    static string Text(string path) => View.Find<Text>(path).text;
    static bool Shown(string path) => View.Visible(View.Find<Transform>(path).gameObject);
    static void Click(string path) { Assert.True(View.Find<Button>(path)?.Press() == true, path); EngineHost.Run(1); }
    static bool Logged(string text) => Debug.Logged.Any(l => l.Contains(text));

    [Fact]
    public void M8_AFinishedAdPaysAndSaves()
    {
        OpenMenu();
        Click("GetMoney");
        Assert.True(Shown("GetMoneyPanel/WatchVideo") && !Shown("MainMenu/Play"));
        Click("WatchVideo");
        Assert.Equal(6000, PlayerPrefs.GetInt("Money"));
        Assert.Equal("6000", Text("Money"));
        Click("GetMoneyPanel/Close");
        Assert.True(Shown("MainMenu/Play") && !Shown("GetMoneyPanel/WatchVideo"));
    }

    [Fact]
    public void M8_SkippedOrFailedAdsPayNothing()
    {
        OpenMenu();
        Click("GetMoney");
        Advertisement.NextResult = ShowResult.Skipped;
        Click("WatchVideo");
        Advertisement.NextResult = ShowResult.Failed;
        Click("WatchVideo");
        Assert.Equal(1000, PlayerPrefs.GetInt("Money"));
        Assert.Equal("1000", Text("Money"));
        Assert.True(Logged("skipped") && Logged("The ad failed"));
    }

    static GUIItemPreset Card(string name) => View.Find<GUIItemPreset>(name);

    void OpenStore()
    {
        OpenMenu();
        Click("Characters");
        Click("Store");
    }

    [Fact]
    public void C4_AnUnpaidPurchaseFailsAPaidOneIsOwned()
    {
        OpenStore();
        Assert.True(Logged("OnInitialized: PASS"));
        Click("SpecialForces/Buy");
        Assert.True(Logged("PurchaseFailureReason: PaymentDeclined"));
        Assert.False(PlayerPrefs.HasKey("PlayerSpecialForces"));
        StoreStandIn.PayNext(Card("SpecialForces").ItemPrefab.IAPID);
        Click("SpecialForces/Buy");
        Assert.Equal("true", PlayerPrefs.GetString("PlayerSpecialForces"));
        Click("Restore");
        Assert.True(Logged("RestorePurchases FAIL. Not supported on this platform. Current = WindowsPlayer"));
    }

    [Fact]
    public void C4_TheStoreOutlivesTheMenuAndAppleRestoresOwnedCharacters()
    {
        OpenStore();
        string id = Card("GasMask").ItemPrefab.IAPID;
        SceneManager.LoadScene("Menu");
        EngineHost.Run(1);
        Click("Characters");
        Click("Store");
        StoreStandIn.PayNext(id);
        StoreStandIn.PayNext(Card("Coins").ItemPrefab.IAPID);
        Click("GasMask/Buy");
        Click("Coins/Buy");
        Assert.True(Logged("ProcessPurchase: PASS. Product: '" + id));
        Assert.Equal("true", PlayerPrefs.GetString("PlayerGasMask"));
        Assert.False(PlayerPrefs.HasKey("Coins"));
        PlayerPrefs.DeleteAll();
        Application.platform = RuntimePlatform.IPhonePlayer;
        Click("Restore");
        Assert.True(Logged("RestorePurchases continuing: True"));
        Assert.Equal("true", PlayerPrefs.GetString("PlayerGasMask"));
        Assert.False(PlayerPrefs.HasKey("PlayerSpecialForces"));
    }
}
