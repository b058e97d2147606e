/*
 * Holds an attempt count and a 64-bit last-activation value behind plain get/set properties; the
 * empty constructor leaves both at zero.
 */
using System;

[System.Reflection.Obfuscation(Exclude=true)]
public class BubbleState
{
	private int m_Attempts;
	private Int64 m_LastActivation;
	
	public BubbleState()
	{
	}
	
	public BubbleState(int attempts, Int64 lastActivation)
	{
		m_Attempts = attempts;
		m_LastActivation = lastActivation;
	}
	
	public int Attempts
	{
		get { return this.m_Attempts; }
		set { this.m_Attempts = value; }
	}
	
	public Int64 LastActivation
	{
		get { return this.m_LastActivation; }
		set { this.m_LastActivation = value; }
	}
}
