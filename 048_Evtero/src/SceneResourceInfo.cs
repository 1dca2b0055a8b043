/*
 * Resource descriptor that adds a scene object name to the base type and name; NewInstance carries
 * the name over and Equals compares it.
 */
using Evtero.Scene.V2;
using System;

namespace Evtero
{
    public class SceneResourceInfo : ResourceInfo
    {
        private readonly String _sceneObjectName;

        public SceneResourceInfo(Type type, String name, String sceneObjectName)
            : base(type, name)
        {
            this._sceneObjectName = sceneObjectName;
        }

        public override ResourceInfo NewInstance(String name)
        {
            return new SceneResourceInfo(Type, name, _sceneObjectName);
        }

        public String SceneObjectName
        {
            get { return _sceneObjectName; }
        }

        public override bool Equals(ResourceInfo other)
        {
            var equal = false;
            // A null or differently typed argument fails this test, so Equals returns false for
            // it.
            var typed = other is SceneResourceInfo;

            if (typed)
            {
                var info = (SceneResourceInfo)other;
                // Names are compared ordinally and two null names count as equal; the base
                // comparison runs only when the names match.
                equal = string.Equals(_sceneObjectName, info._sceneObjectName) && base.Equals(other);
            }

            return equal;
        }
    }
}
