/*
 * Two go-to-album targets: the whole Album or a Group.
 */
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.TopPanel 
{
    public enum GoToAlbumStates 
    { 
        Album, 
        Group 
    }
}
