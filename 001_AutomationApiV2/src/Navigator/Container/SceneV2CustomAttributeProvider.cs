/*
 * Supplies two computed attributes, Visible and Touchable, for containers. Each is evaluated on
 * request against the container's own coordinate system.
 */
using AutomationApi.API.Ext;
using AutomationApi.Navigator.Container.CustomAttributes;
using AutomationApi.V2.API.Ext;
using Evtero;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using System;
using System.Collections.Generic;
using AutomationApi.Navigator.Container;

namespace AutomationApi.V2.Navigator.Container
{
    class SceneV2CustomAttributeProvider : ICustomAttributeProvider
    {
        readonly Dictionary<string, Func<IGameComponentContainer, string>> _attributesProvider;

        public SceneV2CustomAttributeProvider()
        {
            _attributesProvider = new Dictionary<string, Func<IGameComponentContainer, string>>
            {
                {"Visible", s =>
                    {
                        var coordinateSystem = s.GetCoordinateSystem();
         
                        var isVisibleOnScreen = s.IsVisibleOnScreen(coordinateSystem);


                        // Values are formatted by bool.ToString, so they read True or False.
                        return isVisibleOnScreen.ToString();
                    }},
                {"Touchable", s =>
                    {
                        var coordinateSystem = s.GetCoordinateSystem(); 
                         

                        // True only for a SceneObject source that passes the IsTouchable extension
                        // and is on screen; every other source reports False.
                        return (s.Source is SceneObject && ((SceneObject) s.Source).IsTouchable() && s.IsVisibleOnScreen(coordinateSystem)).ToString();
                    }

                },
            };
        }

        public string GetValue(IGameComponentContainer container, string attribute)
        {
            // An unlisted attribute name throws KeyNotFoundException; IsCustomAttribute reports
            // which names are accepted.
            return _attributesProvider[attribute].Invoke(container);
        }

        public bool IsCustomAttribute(string attribute)
        {
            return _attributesProvider.ContainsKey(attribute);
        }
    }
}
