/*
 * A song-pack store popup. Show creates it under UIRoot and calls SetData, which subscribes to the
 * store's purchase and restore events; Close and OnDestroy unsubscribe them. Buy buttons call
 * StoreInventory.BuyItem behind a preloader. UpdateChecks maps the four item balances onto
 * checkboxes and button visibility, both on store events and on every fixed step. A finished
 * purchase also rebuilds TrackList so the new songs become available.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Soomla.Store;
using Core;

public class SongsPurchaseMenu : MonoBehaviour
{
	/// <summary>
	/// Loaded on the first Show and reused by later popups.
	/// </summary>
	private static GameObject s_prefab;

	public UISprite checkBox1;
	public UISprite checkBox2;
	public UISprite checkBox3;

	public GameObject btnBuySongPack1;
	public GameObject btnBuySongPack2;
	public GameObject btnBuySongPack3;
	public GameObject btnBuySongAllPacks;

	public static SongsPurchaseMenu Show()
	{
		if (s_prefab == null)
		{
			s_prefab = (Resources.Load("Prefabs/Panels/SongsPurchaseMenu") as GameObject);
		}
		UIRoot uiroot = (UIRoot)UnityEngine.Object.FindObjectOfType(typeof(UIRoot));
		GameObject gameObject = NGUITools.AddChild(uiroot.gameObject, s_prefab);
		SongsPurchaseMenu menu = gameObject.GetComponent<SongsPurchaseMenu>();
		gameObject.GetComponent<UIWidget>().SetAnchor(uiroot.gameObject, 0, 0, 0, 0);
		menu.SetData();
		return menu;
	}

	public void SetData()
	{
		// These static events keep a reference to this instance until it is removed. A popup made
		// without SetData never reacts to store events.
		StoreEvents.OnMarketPurchase += OnMarketPurchase;
		StoreEvents.OnRestoreTransactionsFinished += OnRestoreTransactionsFinished;
		UpdateChecks();
	}

	public void OnBtnClickPurchasePack1()
	{
		Debug.Log("OnBtnClickPurchasePack1");
		purchase("songsPack1");

	}

	public void OnBtnClickPurchasePack2()
	{
		Debug.Log("OnBtnClickPurchasePack2");
		purchase("songsPack2");
	}

	public void OnBtnClickPurchasePack3()
	{
		Debug.Log("OnBtnClickPurchasePack3");
		purchase("songsPack3");
	}

	public void OnBtnClickPurchaseAllPacks()
	{
		Debug.Log("OnBtnClickPurchaseAllPacks");
		purchase("songsAllPack");
	}

	public void OnBtnClickRestore()
	{
		Debug.Log("OnBtnClickRestore");
		SoomlaStore.RestoreTransactions ();
	}

	public void OnBtnClickClose()
	{
		Debug.Log("OnBtnClickClose");
		Close ();
	}

	public void OnMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
	{
		Debug.Log("OnMarketPurchase!");
		this.UpdateChecks();
		TrackList.Init();
	}

	public void OnRestoreTransactionsFinished(bool success)
	{
		Debug.Log("OnRestoreTransactionsFinished!");
		this.UpdateChecks();
	}

	private void purchase(string songsPackItemId)
	{
		try
		{
			// This method hides the preloader only when BuyItem throws.
			PreloaderMenu.Show();
			StoreInventory.BuyItem (songsPackItemId);
		}
		catch(Exception)
		{
			PreloaderMenu.Hide();
		}
	}

	private void UpdateChecks()
	{
		int balance1 = StoreInventory.GetItemBalance("songsPack1");
		int balance2 = StoreInventory.GetItemBalance("songsPack2");
		int balance3 = StoreInventory.GetItemBalance("songsPack3");
		int balanceAll = StoreInventory.GetItemBalance("songsAllPack");

		// A box is only ever switched to checked, never back, so it keeps its prefab sprite until
		// ownership shows.
		checkBox1.spriteName = (balance1 > 0 || balanceAll > 0) ? "checkBoxChecked" : checkBox1.spriteName;
		checkBox2.spriteName = (balance2 > 0 || balanceAll > 0) ? "checkBoxChecked" : checkBox2.spriteName;
		checkBox3.spriteName = (balance3 > 0 || balanceAll > 0) ? "checkBoxChecked" : checkBox3.spriteName;

		btnBuySongPack1.SetActive(balance1 <= 0 && balanceAll <= 0);
		btnBuySongPack2.SetActive(balance2 <= 0 && balanceAll <= 0);
		btnBuySongPack3.SetActive(balance3 <= 0 && balanceAll <= 0);
		// Unlike the per-pack buttons, this one hides as soon as any single pack is owned: with
		// only pack 2 owned, buttons 1 and 3 stay visible and this one hides.
		btnBuySongAllPacks.SetActive(balance1 == 0 && balance2 == 0 && balance3 == 0 && balanceAll == 0);
	}

	private void Close()
	{
		StoreEvents.OnMarketPurchase -= OnMarketPurchase;
		StoreEvents.OnRestoreTransactionsFinished -= OnRestoreTransactionsFinished;
		UnityEngine.Object.Destroy (this.gameObject);
	}

	void OnDestroy()
	{
		// A popup destroyed with its parent, not by Close, lets go of the events too.
		StoreEvents.OnMarketPurchase -= OnMarketPurchase;
		StoreEvents.OnRestoreTransactionsFinished -= OnRestoreTransactionsFinished;
	}

	private void FixedUpdate()
	{
		// Refreshing on every fixed step keeps the display in step with balances between store
		// events, at the cost of four inventory lookups per step.
		this.UpdateChecks();
	}
}
