/*
 * Tracks disposables that an object takes ownership of, such as loaded resources.
 */
using System;

namespace ContentSystem.Scenes
{
	public interface IDisposableOwner
	{
		T AddOwnership<T>(T obj) where T : IDisposable;
		T RemoveOwnership<T>(T obj) where T : IDisposable;
	}
}
