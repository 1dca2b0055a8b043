/*
 * Keeps a component inactive while any lock is held. Each Lock deactivates it and raises a
 * counter, and Release reactivates it only once the counter is back to zero, clamping extra
 * releases at zero.
 */
using Evtero.Components;

namespace Evtero.Ext.Scene
{
   public class SceneObjectLocker
   {
      private readonly GameComponent _slotSceneObject;
      private int _lockCounter;

      public SceneObjectLocker(GameComponent slotSceneObject)
      {
         _slotSceneObject = slotSceneObject;
      }

      public void Lock()
      {
         _lockCounter++;
         _slotSceneObject.Active = false;
      }

      public void Release()
      {
         _lockCounter--;
         if (_lockCounter <= 0)
         {
            _lockCounter = 0;
            _slotSceneObject.Active = true;
         }
      }
   }
}
