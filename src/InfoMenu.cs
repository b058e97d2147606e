using UnityEngine;

public class InfoMenu : MonoBehaviour
{
    /// <summary>
    /// The prefab is loaded on every call, and each call adds another anchored panel.
    /// </summary>
    public static InfoMenu Show()
    {
        GameObject prefab = Resources.Load("Prefabs/Panels/InfoMenu") as GameObject;
        UIRoot uiRoot = GameObject.FindObjectOfType(typeof(UIRoot)) as UIRoot;

        GameObject screen = uiRoot.gameObject.AddChild(prefab);
        InfoMenu instance = screen.GetComponent<InfoMenu>();
        screen.GetComponent<UIWidget>().SetAnchor(uiRoot.gameObject, 0, 0, 0, 0);

        return instance;
    }

    public void OnBtnClickClose()
    {
        Debug.Log("OnBtnClickClose!");

        Destroy(this.gameObject);
    }
}
