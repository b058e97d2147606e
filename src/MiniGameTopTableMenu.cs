/*
 * Shows the high-score table as a popup under the scene's UIRoot, built from a prefab loaded once
 * and then cached. Show passes a copy of the records, SetData sorts that copy by points, highest
 * first, and fills ten fixed grid rows, with a placeholder name and 0 points in rows that have no
 * record. The row equal (by ==) to the current record is highlighted; Close destroys the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MiniGameTopTableMenu : MonoBehaviour
{
    /// <summary>
    /// Loaded on first use and shared by all instances.
    /// </summary>
    private static GameObject prefab;
    public UIGrid grid;

    /// <summary>
    /// Show the specified items.
    /// </summary>
    /// <param name="records">Records.</param>
    public static MiniGameTopTableMenu Show(List<BubbleRecord> records, BubbleRecord currentBubbleRecord = null)
    {
        if (prefab == null)
        {
            prefab = Resources.Load("Prefabs/Panels/MiniGameTopTableMenu") as GameObject;    
        }

        UIRoot root = FindObjectOfType(typeof(UIRoot)) as UIRoot;
        GameObject go = NGUITools.AddChild(root.gameObject, prefab);
        MiniGameTopTableMenu menu = go.GetComponent<MiniGameTopTableMenu>();
        // Passes a copy, so sorting it never reorders the stored table; a null list shows ten
        // placeholder rows.
        menu.SetData(records != null ? new List<BubbleRecord>(records) : new List<BubbleRecord>(), currentBubbleRecord);
        return menu;
    }

    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <param name="data">Data.</param>
    public void SetData(List<BubbleRecord> data, BubbleRecord currentBubbleRecord = null)
    {
        data.Sort(OnSortMethod);

        // Fills exactly ten rows, so the grid needs at least ten children with a row renderer;
        // records beyond ten are not shown.
        for (int i = 0; i < 10; i++)
        {
            MiniGameTopTableRecordRenderer cell = grid.transform.GetChild(i).GetComponent<MiniGameTopTableRecordRenderer>();

            if (i < data.Count)
            {
                cell.SetData(i + 1, data[i].name, data[i].points, data[i] == currentBubbleRecord);
            }
            else
            {
                cell.SetData(i + 1, Localization.Get("miniGameTopTableMenu.labelPlayer"), 0, false);
            }
        }
    }

    /// <summary>
    /// Raises the close button event.
    /// </summary>
    public void OnBtnClickClose()
    {
        Debug.Log("OnBtnClickClose");
        DestroyFromScene();
    }

    /// <summary>
    /// Destroies from scene.
    /// </summary>
    private void DestroyFromScene()
    {
        GameObject.Destroy(this.gameObject);
    }

    /// <summary>
    /// Sorts records by points, best first.
    /// </summary>
    private static int OnSortMethod(BubbleRecord a, BubbleRecord b)
    {
        // Highest points first; List.Sort is not stable, so equal scores may appear in any order.
        return b.points.CompareTo(a.points);
    }
}
