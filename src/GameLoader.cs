using System.Collections;
using UnityEngine;
using Soomla.Store;
using Core;

/// <summary>
/// Starts the game: loads the saved state, opens the store, builds the track list, loads the DLC bundles and
/// then shows the main UI.
/// </summary>
public class GameLoader : MonoBehaviour
{
	/// <summary>
	/// Where the DLC bundles are downloaded from; each bundle's name is added to it.
	/// </summary>
	public string dlcBaseUrl;
	public GameObject mainUI;

	IEnumerator Start()
	{
		GameGlobals.gameState = GameStateStorage.LoadState() ?? new GameState();
		new PurchaseEventHandler();
		SoomlaStore.Initialize(new PurchasePackAssets());
		TrackList.Init();

		yield return StartCoroutine(DLCManager.LoadBundles(dlcBaseUrl));

		mainUI.SetActive(true);
	}
}
