using System;
using UnityEngine;

/// <summary>
/// Asks for the player's name for the top table.
/// </summary>
public class MiniGameEnterNameMenu : MonoBehaviour
{
    private static GameObject prefab;

    public UIInput input;

    private Action<string> onSave;

    /// <summary>
    /// Shows the name menu.
    /// </summary>
    public static MiniGameEnterNameMenu Show(Action<string> onSave)
    {
        if (prefab == null)
        {
            prefab = Resources.Load("Prefabs/Panels/MiniGameEnterNameMenu") as GameObject;
        }

        UIRoot root = FindObjectOfType(typeof(UIRoot)) as UIRoot;
        GameObject go = NGUITools.AddChild(root.gameObject, prefab);
        MiniGameEnterNameMenu menu = go.GetComponent<MiniGameEnterNameMenu>();

        go.GetComponent<UIWidget>().SetAnchor(root.gameObject, 0, 0, 0, 0);
        menu.SetData(onSave);
        return menu;
    }

    public void SetData(Action<string> onSave)
    {
        this.onSave = onSave;
    }

    /// <summary>
    /// Passes the typed name on and closes the menu.
    /// </summary>
    public void OnBtnClickOk()
    {
        Debug.Log("OnBtnClickOk");
        this.onSave(this.input.value);
        this.DestroyFromScene();
    }

    /// <summary>
    /// Closes the menu without saving.
    /// </summary>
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
