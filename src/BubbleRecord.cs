/*
 * A plain name-and-points pair with public fields, built empty or filled in.
 */
using System;

[System.Reflection.Obfuscation(Exclude=true)]
public class BubbleRecord
{
	public String name;
	public int points;
	
	public BubbleRecord()
	{
	}

	public BubbleRecord(String name, int points)
	{
		this.name = name;
		this.points = points;
	}
}
