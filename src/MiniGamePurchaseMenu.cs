using System;
using System.Collections.Generic;
using UnityEngine;
using Soomla.Store;

/// <summary>
/// A purchase popup that closes itself after a purchase or a restore. It listens to store events
/// only while it is on screen.
/// </summary>
public class MiniGamePurchaseMenu : MonoBehaviour
{
    private static GameObject prefab;

    /// <summary>
    /// Shows the purchase menu.
    /// </summary>
    public static MiniGamePurchaseMenu Show()
    {
        if (prefab == null)
        {
            prefab = Resources.Load("Prefabs/Panels/MiniGamePurchaseMenu") as GameObject;    
        }

        UIRoot root = FindObjectOfType(typeof(UIRoot)) as UIRoot;
        GameObject go = NGUITools.AddChild(root.gameObject, prefab);
        MiniGamePurchaseMenu menu = go.GetComponent<MiniGamePurchaseMenu>();

        go.GetComponent<UIWidget>().SetAnchor(root.gameObject, 0, 0, 0, 0);
        menu.SetData();  
        return menu;
    }

    /// <summary>
    /// Sets the data.
    /// </summary>
    public void SetData()
    {
        // Handlers are added here and removed in DestroyFromScene, so a closed popup gets no store
        // events.
        StoreEvents.OnMarketPurchase += OnMarketPurchase;
        StoreEvents.OnRestoreTransactionsFinished += OnRestoreTransactionsFinished;
    }

    /// <summary>
    /// Raises the btn click purchase event.
    /// </summary>
    public void OnBtnClickPurchase()
    {
        Debug.Log("OnBtnClickPurchase");
        try
        {
            PreloaderMenu.Show();
            StoreInventory.BuyItem("gameBubble");
        }
        catch (System.Exception)
        {
            // If the purchase call throws, the preloader is hidden so the screen is not left
            // blocked. Otherwise the preloader stays on screen here.
            PreloaderMenu.Hide();
        }
    }

    /// <summary>
    /// Raises the btn click restore event.
    /// </summary>
    public void OnBtnClickRestore()
    {
        Debug.Log("OnBtnClickRestore");
        SoomlaStore.RestoreTransactions();
    }

    /// <summary>
    /// Raises the btn click close event.
    /// </summary>
    public void OnBtnClickClose()
    {
        Debug.Log("OnBtnClickClose");
        this.DestroyFromScene();
    }

    /// <summary>
    /// Raises the market purchase event.
    /// </summary>
    /// <param name="pvi">Pvi.</param>
    /// <param name="payload">Payload.</param>
    /// <param name="extra">Extra.</param>
    public void OnMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
    {
        this.DestroyFromScene();
    }

    /// <summary>
    /// Raises the restore transactions finished event.
    /// </summary>
    /// <param name="success">A.</param>
    public void OnRestoreTransactionsFinished(bool success)
    {
        this.DestroyFromScene();
    }

    private void DestroyFromScene()
    {
        // Unsubscribing before Destroy keeps the static store events from holding onto a destroyed
        // popup.
        StoreEvents.OnMarketPurchase -= OnMarketPurchase;
        StoreEvents.OnRestoreTransactionsFinished -= OnRestoreTransactionsFinished;

        GameObject.Destroy(this.gameObject);
    }

    void OnDestroy()
    {
        // A popup destroyed with its parent, not by its own close paths, lets go of the events too.
        StoreEvents.OnMarketPurchase -= OnMarketPurchase;
        StoreEvents.OnRestoreTransactionsFinished -= OnRestoreTransactionsFinished;
    }
}
