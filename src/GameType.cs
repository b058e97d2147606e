#if !UNITY_EDITOR && !USER_EMU
[System.Reflection.Obfuscation(Exclude=true)]
#endif
public enum GameType
{
	Default,
	Bubbles
}
