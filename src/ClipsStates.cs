using System;
using System.Collections.Generic;
using Core;

/// <summary>
/// A set of clips read from a JSON template: the cat's event sounds, or a track's lyrics and
/// animation timing.
/// </summary>
[System.Reflection.Obfuscation(Exclude=true)]
public class ClipsStates
{
	public List<ClipEntry> Data = new List<ClipEntry>();
	/// <summary>
	/// The resource folder the template was loaded from; the loader sets it.
	/// </summary>
	public string FolderPath;

	public ClipEntry GetRandomClipEntry()
	{
		if (Data.Count == 0)
			return null;
		return Data[RandomUtils.GetRandom().Next(0, Data.Count)];
	}

	public ClipEntry GetClipEntryById(string id)
	{
		return Data.Find(entry => entry.Id == id);
	}
}

[System.Reflection.Obfuscation(Exclude=true)]
public class ClipEntry
{
	public string Id;
	public List<ClipLayer> ClipLayers = new List<ClipLayer>();

	/// <summary>
	/// Layers are matched by Id, so a null id finds a layer that has no Id.
	/// </summary>
	public ClipLayer GetClipLayer(string id)
	{
		return ClipLayers.Find(layer => layer.Id == id);
	}
}

[System.Reflection.Obfuscation(Exclude=true)]
public class ClipLayer
{
	public string Id;
	public List<AnimationStateOnAuidoClip> AnimationData = new List<AnimationStateOnAuidoClip>();
	public List<TextStateOnAuidoClip> TextData = new List<TextStateOnAuidoClip>();
}

[System.Reflection.Obfuscation(Exclude=true)]
public class AnimationStateOnAuidoClip : IComparable<AnimationStateOnAuidoClip>
{
	public string NewAnimationState;
	public float AnimationStartTime;
	public float AnimationSpeed;

	/// <summary>
	/// Sorts by start time, earliest first.
	/// </summary>
	public int CompareTo(AnimationStateOnAuidoClip other)
	{
		return AnimationStartTime.CompareTo(other.AnimationStartTime);
	}
}

[System.Reflection.Obfuscation(Exclude=true)]
public class TextStateOnAuidoClip
{
	public float TextStartTime;
	public string NewTextState;
	public List<TextHighlight> TextHighlightData = new List<TextHighlight>();
}

[System.Reflection.Obfuscation(Exclude=true)]
public class TextHighlight
{
	public List<TextHighlightChunk> Data = new List<TextHighlightChunk>();
}

[System.Reflection.Obfuscation(Exclude=true)]
public class TextHighlightChunk
{
	public string Text;
	public float Delay;
}
