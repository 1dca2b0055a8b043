using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot88
{
    public class Slot88ReelsGame : BaseReelsGame
    {
        public Slot88ReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0) : base(gameConfig, maxReSpinsQuantity)
        {
        }

        /// <summary>
        /// Because one icon is added on the last reel, the start animation would play twice; only
        /// the first award runs it, and later awards just release the awaiter.
        /// </summary>
        protected override void SendStartFreeSpins(Awaiter awaiter, int previousCountFreeSpins, int freeSpinsQuantity)
        {
            //Делаем так в следствии нашего решения добавить одну иконку на последний барабан.
            //В случае паралельной растановки иконок это так же работало бы.
            //А так перестает, из за того что мы проигрываем этот аним дважды
            if (previousCountFreeSpins == 0)
            {
                base.SendStartFreeSpins(awaiter, previousCountFreeSpins, freeSpinsQuantity);
            }
            else
            {
                awaiter.Release();
            }
        }
    }
}
