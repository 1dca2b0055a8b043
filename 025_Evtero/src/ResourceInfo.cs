using System;

namespace Evtero
{
	/// <summary>
	/// What a content manager is asked for: a resource name and the type to read it as. Two
	/// requests are the same resource when they are of the same kind with equal type and name
	/// (subclasses add their options). A reader that makes a fresh object for every request calls
	/// DisableCaching, and the manager then keeps no copy.
	/// </summary>
	public class ResourceInfo : IEquatable<ResourceInfo>
	{
		public readonly Type Type;
		public readonly string Name;

		private volatile bool _cachingDisabled;

		public ResourceInfo(Type type, string name)
		{
			Type = type;
			Name = name;
		}

		public bool IsCachingDisabled => _cachingDisabled;

		public void DisableCaching() => _cachingDisabled = true;

		/// <summary>
		/// The same request for another name.
		/// </summary>
		public virtual ResourceInfo NewInstance(string name) => new ResourceInfo(Type, name);

		public virtual bool Equals(ResourceInfo other) =>
			other != null && other.GetType() == GetType() && other.Type == Type && string.Equals(other.Name, Name);

		public override bool Equals(object obj) => obj is ResourceInfo other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(Type, Name);

		public override string ToString() => $"{Type?.Name}:{Name}";
	}
}
