using System;
using UnityEngine;

/// <summary>
/// Lets the player start the bubble game at any level from 1 to the best level reached.
/// </summary>
public class MiniGameLevelMenu : MonoBehaviour
{
    private static GameObject prefab;

    public UILabel labelLevels;

    private int maxLevel;
    private Action<int> onSelect;

    /// <summary>
    /// Shows the level menu.
    /// </summary>
    public static MiniGameLevelMenu Show(int bestLevel, Action<int> onSelect)
    {
        if (prefab == null)
        {
            prefab = Resources.Load("Prefabs/Panels/MiniGameLevelMenu") as GameObject;
        }

        UIRoot root = FindObjectOfType(typeof(UIRoot)) as UIRoot;
        GameObject go = NGUITools.AddChild(root.gameObject, prefab);
        MiniGameLevelMenu menu = go.GetComponent<MiniGameLevelMenu>();

        go.GetComponent<UIWidget>().SetAnchor(root.gameObject, 0, 0, 0, 0);
        menu.SetData(bestLevel, onSelect);
        return menu;
    }

    /// <summary>
    /// Level 1 is always offered, even before any level was reached.
    /// </summary>
    public void SetData(int bestLevel, Action<int> onSelect)
    {
        this.maxLevel = Math.Max(bestLevel, 1);
        this.onSelect = onSelect;
        this.labelLevels.text = string.Format(Localization.Get("miniGameLevelMenu.labelLevels"), this.maxLevel);
    }

    /// <summary>
    /// Choosing a level closes the menu; a level that is not offered is ignored.
    /// </summary>
    public void OnBtnClickLevel(int level)
    {
        Debug.Log("OnBtnClickLevel " + level);
        if (level < 1 || level > this.maxLevel)
        {
            Debug.Log("Level " + level + " is not offered");
            return;
        }

        this.onSelect(level);
        this.DestroyFromScene();
    }

    public void OnBtnClickClose()
    {
        Debug.Log("OnBtnClickClose");
        this.DestroyFromScene();
    }

    private void DestroyFromScene()
    {
        GameObject.Destroy(this.gameObject);
    }
}
