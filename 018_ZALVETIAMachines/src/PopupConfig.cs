/*
 * Holds the package and scene a popup comes from and the name of its close button; all fields are
 * public and are set by the constructor.
 */
namespace ZALVETIA.Machines
{
    public class PopupConfig
    {
        public string Package;
        public string SceneFile;
        public string CloseBtnName;
        public string SceneV2;
        public bool IsSceneFromLobbyPackage = false;

        public PopupConfig(string package, string sceneFile, string closeBtnName, string sceneV2 = null, bool isSceneFromLobbyPackage = false)
        {
            Package = package;
            SceneFile = sceneFile;
            CloseBtnName = closeBtnName;
            SceneV2 = sceneV2;
            this.IsSceneFromLobbyPackage = isSceneFromLobbyPackage;
        }
    }
}
