// Stand-in for the NGUI user-interface library: widgets keep the state that the game sets and reads
// (text, sprite name, size, colour, anchor, slider value); nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int minimumHeight = 320;
    public int maximumHeight = 1536;
}

public class UIWidget : MonoBehaviour
{
    public int width = 100;
    public int height = 100;
    public Color color = Color.white;
    public GameObject anchorTarget;

    public void SetAnchor(GameObject target, int left, int bottom, int right, int top) { anchorTarget = target; }
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
}

/// <summary>Lays its children out in one column, cellHeight apart.</summary>
public class UIGrid : MonoBehaviour
{
    public float cellHeight = 50f;

    public void Reposition()
    {
        for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).localPosition = new Vector3(0, -i * cellHeight, 0);
    }
}

/// <summary>Its value is set by a drag; letting go (NGUI's OnPress(false)) calls onDragFinished.</summary>
public class UISlider : MonoBehaviour
{
    private float sliderValue;
    public Action onDragFinished;

    public float value { get { return sliderValue; } set { sliderValue = Mathf.Clamp01(value); } }

    void OnPress(bool pressed)
    {
        if (!pressed && onDragFinished != null) onDragFinished();
    }
}

public class UIInput : MonoBehaviour
{
    public string value { get; set; } = string.Empty;
}

public class UILocalize : MonoBehaviour
{
    public string key;

    public void SetKey(string newKey)
    {
        key = newKey;
        var label = GetComponent<UILabel>();
        if (label != null) label.text = Localization.Get(key);
    }
}

/// <summary>Reads Resources/Localization.csv: a header "KEY,En", then one key and its text a line.</summary>
public static class Localization
{
    private static Dictionary<string, string> texts;

    public static string language = "En";

    public static string Get(string key)
    {
        if (texts == null)
        {
            texts = new Dictionary<string, string>();
            var asset = Resources.Load("Localization") as TextAsset;
            string[] lines = asset == null ? new string[0] : asset.text.Replace("\r", string.Empty).Split('\n');
            int column = lines.Length == 0 ? 1 : Array.IndexOf(lines[0].Split(','), language);
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cells = lines[i].Split(',');
                if (cells.Length > column) texts[cells[0]] = cells[column].Replace("\\n", "\n");
            }
        }
        return texts.TryGetValue(key, out var text) ? text : key;
    }
}

public static class NGUITools
{
    /// <summary>Instantiates the prefab under the parent, at the parent's origin.</summary>
    public static GameObject AddChild(this GameObject parent, GameObject prefab)
    {
        var go = (GameObject)UnityEngine.Object.Instantiate(prefab, parent.transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        return go;
    }
}

/// <summary>Scales its object to the target over the duration (game time), then calls the finished callbacks once.</summary>
public class TweenScale : MonoBehaviour
{
    private Vector3 from;
    private Vector3 to;
    private float duration;
    private float elapsed;
    private readonly List<Action> onFinished = new List<Action>();

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        var tween = go.GetComponent<TweenScale>() ?? go.AddComponent<TweenScale>();
        tween.from = go.transform.localScale;
        tween.to = scale;
        tween.duration = duration;
        tween.elapsed = 0;
        tween.enabled = true;
        return tween;
    }

    public void AddOnFinished(Action callback) { onFinished.Add(callback); }

    void Update()
    {
        elapsed += Time.deltaTime;
        float t = duration <= 0 ? 1 : Mathf.Clamp01(elapsed / duration);
        transform.localScale = from + (to - from) * t;
        if (t < 1) return;
        enabled = false;
        var callbacks = onFinished.ToArray();
        onFinished.Clear();
        foreach (var callback in callbacks) callback();
    }
}
