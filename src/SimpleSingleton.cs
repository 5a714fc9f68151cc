/*
 * Plain-class singleton whose single T is created lazily and thread-safely on first Instance read.
 */
using System;

// inherit from this class to create singleton
public class SimpleSingleton<T> where T : class, new()
{
	private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

	protected SimpleSingleton()
	{
		
	}

	public static T Instance => instance.Value;
}
