using System.Collections.Generic;
using System.Linq;
using Evtero.Components;
using Evtero.Scene.V1;
using Evtero.Scene.V3;
using Evtero.Video;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.ReferenceAnticipators
{
    public static class SceneObjectsOptimizer
    {
        /// <summary>
        /// <para>This function is crutch that removes a bug, caused by a VideoPlayer race in AL2 graphics tecnical data,</para>
        /// <para>which describes animation image paths.</para>        
        /// <para>That bug attempts to create the same <see cref="VideoPlayer"/> twice for the same video, that causes an exception.</para>
        /// <para>That situation is happened depending on specified quality, device performance and VSync state.</para>
        /// <para>Sometimes it is a wrong way to duplicate functions, but this solution have to produce a little delta impact on different quilities, performance and VSync settings,</para>
        /// <para>if it is used for all the settings.</para>
        /// </summary>
        /// <param name="objects"></param>
        public static void RemoveDuplicatedDecoders(IEnumerable<GameComponent> objects)
        {
            // The check looks only at the first item; when it is an AbstractNode, the whole
            // sequence is left unchanged.
            if (objects.FirstOrDefault() is AbstractNode)
                return;
            // The first player seen for each video name becomes the shared one for all later
            // objects with that name.
            var dictionary = new Dictionary<string, VideoPlayer>();
            foreach (var i in objects)
            foreach (var videoSceneObject in i.FindByType<VideoSceneObject>())
                if (!dictionary.TryGetValue(videoSceneObject.VideoName, out var videoPlayer))
                {
                    dictionary.Add(videoSceneObject.VideoName, videoSceneObject.VideoPlayer);
                }
                else if (videoSceneObject.VideoPlayer != videoPlayer)
                {
                    // Before a duplicate player is replaced it is disposed, so only one player
                    // stays alive for each video name.
                    if (!(videoSceneObject.VideoPlayer is null))
                        videoSceneObject.VideoPlayer.Dispose();
                    videoSceneObject.VideoPlayer = videoPlayer;
                }
        }
    }
}
