/*
 * Extension helpers for IPlugin. Two overloads add a footer scene to the plugin scene at draw
 * order 1000, but only on iPad. The content-manager overload builds and returns a composite
 * sub-manager, and the content-provider overload returns the template id with its node. Both
 * return null on other devices and do not dispose what they return. The other two helpers build
 * package names from SubGameId.
 */
using ZALVETIA.Machines.Content;
using ZALVETIA.Machines.Shared;
using ContentSystem;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using Evtero.Audio;
using Evtero.Platform;
using System.Collections.Generic;
using Evtero.Scene.V2;
using Evtero.Resource.Scene.V2;
using Evtero.Content;
using Evtero;
using Evtero.Scene.V2.Builders.V2;

namespace ZALVETIA.Machines
{
    public static class PluginExtensions
    {
        public static IContentManager AddIPadFooterBorder(this IPlugin plugin, IContentManager contentManager)
        {
            if (Utils.IsIPad)
            {
                // The scene below is loaded through this sub-manager, which is why it is returned
                // to the caller.
                var subContentManager = CompositeContentManager.Build(plugin.Scene.Game, contentManager, "game", true);
                var scene = new SceneBuilder(plugin.Scene.Game,subContentManager)
                    .BuildSceneObject<SceneObject>("root", subContentManager.Load<SceneResource>("bonus/footer/scene.object"));
                scene.DrawOrder = 1000;
                plugin.Scene.AddChild(scene);

                return subContentManager;
            }
            else
            {
                return null;
            }
        }

        public static KeyValuePair<string, ContentNode>? AddIPadFooterBorder(this IPlugin plugin, IContentProvider contentProvider)
        {
            if (Utils.IsIPad)
            {
                var templateId = "bonus/footer";
                var node = contentProvider.Get(templateId);
                // Loads the scene straight from the node's own content manager, so the node has to
                // stay alive while the scene is shown.
                var scene = node.ContentManager.Load<SceneObject>("scene.object");
                scene.DrawOrder = 1000;
                plugin.Scene.AddChild(scene);


                return new KeyValuePair<string, ContentNode>(templateId, node);
            }
            else
            {
                return null; ;
            }
        }

        public static string GetGameCommonPacakgeName(this IPlugin plugin)
        {
            // With SubGameId 7 this gives "game7_common".
            return string.Format("{0}_common", plugin.GetPackageName());
        }

        public static string GetPackageName(this IPlugin plugin)
        {
            // With SubGameId 7 this gives "game7".
            return string.Format("game{0}", plugin.SubGameId);
        }
    }
}
