using System;

namespace ZALVETIA.Machines.Slot.Factory
{
    /// <summary>An object that finishes its construction once made (virtual calls it may not make in its constructor).</summary>
    public interface IPostConstructable
    {
        void PostConstruction();
    }

    /// <summary>An object that finishes its construction from a value once made (its scene, the start response...).</summary>
    public interface IPostConstructable<in TArg>
    {
        void PostConstruction(TArg arg);
    }

    /// <summary>Makes an object and runs its post construction before handing it out.</summary>
    public static class PostConstructionFactory
    {
        public static T Create<T>() where T : IPostConstructable, new()
        {
            return Create(() => new T());
        }

        public static T Create<T>(Func<T> create) where T : IPostConstructable
        {
            var result = create();
            result.PostConstruction();
            return result;
        }

        public static T Create<T, TArg>(Func<T> create, TArg arg) where T : IPostConstructable<TArg>
        {
            var result = create();
            result.PostConstruction(arg);
            return result;
        }
    }
}
