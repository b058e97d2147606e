/*
 * Removes every child under an NGUI grid and then asks the grid to lay out again, leaving it
 * empty.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// NGUI extension tools.
/// </summary>
public class NGUExtTools : ScriptableObject
{
    /// <summary>
    /// Clears the childs.
    /// </summary>
    /// <param name="grid">Grid.</param>
    public static void ClearChilds(UIGrid grid)
    {
        // Children are collected first, because detaching them changes childCount and the child
        // indices during the loop.
        List<Transform> removableChilds = new List<Transform>();

        for (int i = 0; i < grid.transform.childCount; i++)
        {
            removableChilds.Add(grid.transform.GetChild(i));
        }

        foreach (var child in removableChilds)
        {
            // Destroy only happens at the end of the frame, so detaching first takes the child out
            // of the grid before Reposition runs.
            child.parent = null;
            Destroy(child.gameObject);
        }

        grid.Reposition();
    }
}
