/*
 * A progress popup created from a prefab under the scene's UIRoot. Show turns on one of two
 * containers depending on the caching flag. UpdateState fills the bar and labels only in the
 * caching variant, and Close destroys the popup.
 */
using UnityEngine;

public class DownloadMenu : MonoBehaviour
{
	public UISprite progressBar;
	public UILabel labelDownloadPercentage;
	public UILabel labelDownloadStatus;
	public GameObject downloadingContainer;
	public GameObject loadingContainer;

	private bool isCaching;

	public static DownloadMenu Show(bool isCaching)
	{
		GameObject prefab = (Resources.Load("Prefabs/DownloadMenu") as GameObject);
		
		UIRoot uiroot = (UIRoot)Object.FindObjectOfType(typeof(UIRoot));
		GameObject gameObject = NGUITools.AddChild(uiroot.gameObject, prefab);
		DownloadMenu menu = gameObject.GetComponent<DownloadMenu>();
		
		// Zero offsets on every side stretch the popup to fill the root.
		gameObject.GetComponent<UIWidget>().SetAnchor(uiroot.gameObject, 0, 0, 0, 0);

		menu.SetData (isCaching);

		return menu;
	}

	private void SetData(bool isCaching)
	{
		this.isCaching = isCaching;
		downloadingContainer.SetActive (isCaching);
		loadingContainer.SetActive (!isCaching);
	}

	public void Close ()
	{
		Object.Destroy(this.gameObject);
	}

	public void UpdateState(float progress, int currentBundle, int count, int size)
	{
		if(!this.isCaching) return;
		
		labelDownloadStatus.text = string.Format (Localization.Get ("downloadMenu.labelStatus"), currentBundle, count);
		// Progress is a 0..1 fraction: 0.456 shows "45%" because the cast truncates, and sets the
		// bar's x scale to 0.456.
		labelDownloadPercentage.text = string.Format ("{0}%", (int)(progress*100));
		progressBar.transform.localScale = new Vector3(progress , 1,1);
	}
}
