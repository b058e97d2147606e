/*
 * Main screen controller for the Soomla store and Unity Ads. Start subscribes to store events,
 * mutes any background sound already playing, refreshes the music and purchase buttons, and
 * schedules ads. Purchase, refund and restore events refresh the purchase button, reinitialize
 * TrackList and hide the preloader; failure and cancel events only hide the preloader. Game state
 * is saved on pause and before quitting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using Soomla.Store;
using Core;

public class UIMainScreen : MonoBehaviour
{
    public GameObject btnPurchase;
    public UISprite btnBackgroundMuiscIcon;
    
	void Start()
	{
		StoreEvents.OnMarketPurchase += OnMarketPurchase;
		StoreEvents.OnMarketRefund += OnMarketRefund;
		StoreEvents.OnRestoreTransactionsFinished += OnRestoreTransactionsFinished;
		StoreEvents.OnBillingNotSupported += OnBillingNotSupported;
		StoreEvents.OnUnexpectedErrorInStore += OnUnexpectedErrorInStore;
		StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCancelled;
		StoreEvents.OnGoodBalanceChanged += OnGoodBalanceChanged;

        if (SoundManager.IsSoundSourcePlaying())
        {
            SoundManager.EnableSounds(false);
            SoundManager.PlayBackgroundSound(null);
        }

        UpdateBacgroundMusicBtn();
        UpdatePurchaseBtnStatus();
        SetupUnityADS();
    }

    /// <summary>
    /// Runs only where ads are supported; precaching is allowed before Initialize, and the ad timer
    /// starts right after.
    /// </summary>
    private void SetupUnityADS()
    {
        if (!Advertisement.isSupported)
            return;

        Advertisement.allowPrecache = true;

        Advertisement.Initialize(gameId: "YOUR_UNITY_ADS_GAME_ID", testMode: false);

        StartCoroutine(ShowAdWhenReady());
    }

    /// <summary>
    /// Waits waitTime seconds, polls each frame until an ad is ready, and shows it only if none of
    /// the five items has a positive balance. The first run (30 s, looping) starts one more 300 s
    /// run that does not loop, so at most two ads show per Start.
    /// </summary>
    private IEnumerator ShowAdWhenReady(int waitTime = 30, bool isLoop = true)
    {
        yield return new WaitForSeconds(waitTime);
        while (!Advertisement.isReady())
        {
            yield return null;
        }

        if (StoreInventory.GetItemBalance("songsPack1") <= 0 &&
            StoreInventory.GetItemBalance("songsAllPack") <= 0 &&
            StoreInventory.GetItemBalance("songsPack3") <= 0 &&
            StoreInventory.GetItemBalance("gameBubble") <= 0 &&
            StoreInventory.GetItemBalance("songsPack2") <= 0)
            Advertisement.Show();
        if (isLoop)
            StartCoroutine(ShowAdWhenReady(300, false));
    }

	private void UpdatePurchaseBtnStatus()
	{
        int pack1Balance = StoreInventory.GetItemBalance("songsPack1");
        int pack2Balance = StoreInventory.GetItemBalance("songsPack2");
        int pack3Balance = StoreInventory.GetItemBalance("songsPack3");
        int allPacksBalance = StoreInventory.GetItemBalance("songsAllPack");
        // && binds tighter than ||, so songsPack1, songsPack2 and songsPack3 must all be owned
        // unless songsAllPack is.
        bool isSongsPurchased = pack1Balance > 0 && pack2Balance > 0 && pack3Balance > 0 || allPacksBalance > 0;
        btnPurchase.SetActive(!isSongsPurchased);
    }

    public void OnBtnClickInfo()
	{
		Debug.Log("OnBtnClickInfo!");

        InfoMenu.Show();
    }

	public void OnBtnClickBackgroundMusic()
	{
		Debug.Log("OnBtnClickBackgroundMusic!");

        // Turns sound off when it is playing and on when it is not, then updates the icon to
        // match.
        SoundManager.EnableSounds(!SoundManager.IsSoundSourcePlaying());

        this.UpdateBacgroundMusicBtn();
    }

	public void StopBackgroundMusic()
	{
        SoundManager.EnableSounds(false);

        this.UpdateBacgroundMusicBtn();
    }

	public void OnMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
	{
		UpdatePurchaseBtnStatus();
        TrackList.Init();
        PreloaderMenu.Hide();        
    }

	public void OnMarketRefund(PurchasableVirtualItem pvi)
	{
        // A refund removes one unit of the item before the button and track list are refreshed.
        pvi.Take(1);
		UpdatePurchaseBtnStatus();
        TrackList.Init();
        PreloaderMenu.Hide();    
    }

	public void OnRestoreTransactionsFinished(bool success)
	{
        UpdatePurchaseBtnStatus();
        TrackList.Init();
        PreloaderMenu.Hide();
    }

	public void OnBillingNotSupported()
	{
        PreloaderMenu.Hide();
    }

	public void OnUnexpectedErrorInStore(string message)
	{
        PreloaderMenu.Hide();
    }

	public void OnMarketPurchaseCancelled(PurchasableVirtualItem pvi)
	{
        PreloaderMenu.Hide();
    }

	public void OnGoodBalanceChanged(VirtualGood good, int balance, int amountAdded)
	{
        TrackList.Init();
    }

    void UpdateBacgroundMusicBtn()
    {
        btnBackgroundMuiscIcon.spriteName = (SoundManager.IsSoundSourcePlaying()) ? "btnMusicOff" : "btnMusicOn";
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Saves only when the app pauses, not when it resumes.
        if (!pauseStatus)
        {
            return;
        }

        GameStateStorage.SaveState(GameGlobals.gameState);
    }

    void Update()
    {
        // GetKey is true on every frame a key is held; the first such frame saves, unsubscribes
        // and quits.
        if (Input.GetKey(KeyCode.Escape) || Input.GetKey (KeyCode.Home) || Input.GetKey (KeyCode.Menu)) 
		{
            PrepareToQuit();
            Application.Quit(); 
        }
    }

    void PrepareToQuit()
    {
        GameStateStorage.SaveState(GameGlobals.gameState);
        StoreEvents.OnMarketPurchase -= OnMarketPurchase;
        StoreEvents.OnMarketRefund -= OnMarketRefund;
        StoreEvents.OnRestoreTransactionsFinished -= OnRestoreTransactionsFinished;
        StoreEvents.OnBillingNotSupported -= OnBillingNotSupported;
        StoreEvents.OnUnexpectedErrorInStore -= OnUnexpectedErrorInStore;
        StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCancelled;
        StoreEvents.OnGoodBalanceChanged -= OnGoodBalanceChanged;

        SoomlaStore.StopIabServiceInBg();
    }

    void OnDestroy()
    {
        // A screen destroyed without quitting lets go of the store events too.
        StoreEvents.OnMarketPurchase -= OnMarketPurchase;
        StoreEvents.OnMarketRefund -= OnMarketRefund;
        StoreEvents.OnRestoreTransactionsFinished -= OnRestoreTransactionsFinished;
        StoreEvents.OnBillingNotSupported -= OnBillingNotSupported;
        StoreEvents.OnUnexpectedErrorInStore -= OnUnexpectedErrorInStore;
        StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCancelled;
        StoreEvents.OnGoodBalanceChanged -= OnGoodBalanceChanged;
    }
}
