/*
 * Message pop-up. Show loads the Prefabs/WarningMenu prefab on every call, adds it under UIRoot
 * anchored to fill it, sets the label to the given text and returns the instance; the close button
 * destroys it.
 */
using UnityEngine;

public class WarningMenu : MonoBehaviour
{
    public UILabel labelText;

    public static WarningMenu Show(string _text)
    {
        GameObject prefab = Resources.Load("Prefabs/WarningMenu") as GameObject;
        UIRoot uiRoot = GameObject.FindObjectOfType(typeof(UIRoot)) as UIRoot;
        
        GameObject screen = uiRoot.gameObject.AddChild(prefab);
        WarningMenu instance = screen.GetComponent<WarningMenu>();
		screen.GetComponent<UIWidget>().SetAnchor(uiRoot.gameObject, 0, 0, 0, 0);
		instance.labelText.text = _text;
        instance.SetData();

        return instance;
    }

    public void SetData()
    {
    }

    public void OnBtnClickClose()
	{
		Debug.Log("OnBtnClickClose!");

        Destroy(this.gameObject);
    }
}
