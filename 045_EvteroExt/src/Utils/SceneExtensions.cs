using System.Collections.Generic;
using Evtero.Scene.V3;
using Evtero.Components;
using Evtero.Ext.Exceptions;
using Evtero.Scene.V2;

namespace Evtero.Ext.Utils
{
    /// <summary>
    /// Additional helpers for scene graph hierarchies processing.
    /// </summary>
    public static class SceneExtensions
    {
        /// <summary>
        /// Search required SceneObject with concrete id.
        /// Throws exception if not found.
        /// Use it only instead SceneObject.FindById(). 
        /// </summary>
        public static SceneObject ById(this SceneObject sceneObject, string id)
        {
            // Turns a null lookup into an exception, so callers never get null back from here.
            var result = sceneObject.FindById<SceneObject>(id);
            if (result == null)
            {
                throw new SceneObjectNotFoundException($"\"{id}\" can not be found");
            }
            return result;
        }

        /// <summary>
        /// Search required SceneObject with concrete type and id.
        /// Throws exception if not found.
        /// Use it only instead SceneObject.FindById(). 
        /// </summary>
        public static T ById<T>(this SceneObject sceneObject, string id) where T : SceneObject
        {
            var result = sceneObject.FindById<T>(id);
            if (result == null)
            {
                throw new SceneObjectNotFoundException($"{typeof(T)} with id \"{id}\" can not be found");
            }
            return result;
        }

        /// <summary>
        /// Search all SceneObjects with concrete type, and concrete id.
        /// Throws exception if not found.
        /// Use it only instead SceneObject.FindById(). 
        /// </summary>
        public static IEnumerable<T> AllById<T>(this SceneObject sceneObject, string id) where T : SceneObject
        {
            var result = sceneObject.FindAllById<T>(id);
            // Only a null result throws; an empty collection is returned as it is.
            if (result == null)
            {
                throw new SceneObjectNotFoundException($"{typeof(T)}s with id \"{id}\" can not be found");
            }
            return result;
        }

        public static void AddChildWithId(this SceneObject sceneObject, SceneObject child, string id)
        {
            // The id is set before the child is added, so it can already be found by id once it is
            // attached.
            child.Id = id;

            sceneObject.AddChild(child);
        }

        public static void AddChildWithId(this SceneObject sceneObject, SceneObject child, string id, string placeholderId)
        {
            // Throws SceneObjectNotFoundException when the placeholder is missing, and in that
            // case the child is never added.
            sceneObject.ById(placeholderId)
                .AddChildWithId(child, id);
        }

        public static void RemoveChildById(
            this SceneObject sceneObject, string id,
            ComponentRemoveMode mode = ComponentRemoveMode.WithChildren)
        {
            // A missing id throws before anything is removed.
            var found = sceneObject.ById(id);
            sceneObject.RemoveChild(found, mode);
        }
    }
}
