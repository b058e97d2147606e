/*
 * Shows a spinner overlay. Show loads the PreloaderMenu prefab once, adds it under the scene's
 * UIRoot anchored to fill it, and stores the instance for Hide to destroy. Update rotates the
 * indicator SPEED degrees per second.
 */
using UnityEngine;



public class PreloaderMenu : MonoBehaviour
{
    public UISprite indicator;
    public float SPEED = 100.0f;

    /// <summary>
    /// Cached across calls, so Resources.Load runs only on the first Show.
    /// </summary>
    private static GameObject prefab;
    private static PreloaderMenu instance;

    public static PreloaderMenu Show()
    {
        Debug.Log("UIPreloaderScreen cteated!");
        if (prefab == null)
            prefab = Resources.Load("PreloaderMenu") as GameObject;

        UIRoot uiRoot = GameObject.FindObjectOfType(typeof(UIRoot)) as UIRoot;
        GameObject screen = uiRoot.gameObject.AddChild(prefab);
		screen.GetComponent<UIWidget>().SetAnchor(uiRoot.gameObject, 0, 0, 0, 0);
        instance = screen.GetComponent<PreloaderMenu>();

        return instance;
    }

    public static void Hide()
    {
        if (instance != null)
        {
            GameObject.Destroy(instance.gameObject);
        }
    }


    void Update()
    {
        indicator.transform.RotateAround(Vector3.back, Time.deltaTime * SPEED);
    }

}
