/*
 * Holds a mood's display strings; == and != defer to the struct's default Equals, which compares
 * all five strings by value.
 */
using System;

[Serializable]
public struct Mood
{
	public string   id;
	public string   title;
	public string   icon;
	public string   textimage;
	public string   tagline;

	public static bool operator == (Mood m1, Mood m2)
	{
		return m1.Equals(m2);
	}

	public static bool operator != (Mood m1, Mood m2)
	{
		return !(m1.Equals(m2));
	}

	public override string ToString ()
	{
		return "id : " + id + "tagline" + tagline + " Title : " + title;
	}
}
