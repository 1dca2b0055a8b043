/*
 * Video placement that adds a video name and a Loop flag.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1
{
    public class VideoSceneObjectDescription : PlaceHolderDescription
    {
        [JSONValue(Name = "video")]
        public string VideoName;

        [JSONValue(Name = "loop")]
        public bool Loop;

        /// <summary>
        /// Loop starts true, so the flag holds true unless it is overwritten.
        /// </summary>
        public VideoSceneObjectDescription()
        {
            Loop = true;
        }
    }
}
