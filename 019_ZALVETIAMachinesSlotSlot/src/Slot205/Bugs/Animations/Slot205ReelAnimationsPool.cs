/*
 * Reuses jackpot and multiplier animation controls through two stacks. A get pops a stored control
 * or, when the stack is empty, creates one through the control factory, and a free pushes it back.
 * Stack access happens inside LockTagged scopes, but creation runs outside them. Dispose disposes
 * only the controls stored at that moment.
 */
using System.Collections.Generic;
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot205.Bugs.Animations
{
    public class Slot205ReelAnimationsPool
    {
        private readonly ISlotUiControlFactory _controlFactory;

        private readonly Stack<Slot205JackpotAnimationControl> _jackpotAnimationsStack;
        private readonly Stack<Slot205MultiplierAnimationControl> _multiplierAnimationsStack;

        public Slot205ReelAnimationsPool(ISlotUiControlFactory controlFactory, int capacity)
        {
            _controlFactory = controlFactory;

            // capacity only presizes the stacks, which grow past it.
            _jackpotAnimationsStack = new Stack<Slot205JackpotAnimationControl>(capacity);
            _multiplierAnimationsStack = new Stack<Slot205MultiplierAnimationControl>(capacity);
        }

        public Slot205JackpotAnimationControl GetJackpotAnimation()
        {
            using (_jackpotAnimationsStack.LockTagged())
            {
                if (_jackpotAnimationsStack.Count > 0)
                    return _jackpotAnimationsStack.Pop();
            }
            // Reached only when the stack was empty; the new control is not recorded, so the pool
            // holds it only once it is freed.
            return _controlFactory.CreateAndInitialize<Slot205JackpotAnimationControl>();
        }

        public void FreeJackpotAnimation(Slot205JackpotAnimationControl animation)
        {
            using (_jackpotAnimationsStack.LockTagged())
            {
                // Freeing is not checked for duplicates, so each control must be freed once per
                // get.
                _jackpotAnimationsStack.Push(animation);
            }
        }

        public void FreeJackpotAnimations(IReadOnlyList<Slot205JackpotAnimationControl> animations)
        {
            using (_jackpotAnimationsStack.LockTagged())
            {
                // Pushes in list order, so the last element is popped first.
                foreach (var animObj in animations)
                    _jackpotAnimationsStack.Push(animObj);
            }
        }

        public Slot205MultiplierAnimationControl GetMultiplierAnimation()
        {
            using (_multiplierAnimationsStack.LockTagged())
            {
                if (_multiplierAnimationsStack.Count > 0)
                    return _multiplierAnimationsStack.Pop();
            }
            // Same fallback as for jackpot controls when no multiplier control is stored.
            return _controlFactory.CreateAndInitialize<Slot205MultiplierAnimationControl>();
        }

        public void FreeMultiplierAnimation(Slot205MultiplierAnimationControl animation)
        {
            using (_multiplierAnimationsStack.LockTagged())
            {
                _multiplierAnimationsStack.Push(animation);
            }
        }

        public void FreeMultiplierAnimations(IReadOnlyList<Slot205MultiplierAnimationControl> animations)
        {
            using (_multiplierAnimationsStack.LockTagged())
            {
                // Same per-element push as the jackpot variant, and an empty list changes nothing.
                foreach (var animObj in animations)
                    _multiplierAnimationsStack.Push(animObj);
            }
        }

        public void Dispose()
        {
            // Controls handed out and not yet freed are not touched here and remain the caller's
            // to dispose.
            using (_jackpotAnimationsStack.LockTagged())
            {
                _jackpotAnimationsStack.ForEach(animation => animation.Dispose());
                _jackpotAnimationsStack.Clear();
            }

            using (_multiplierAnimationsStack.LockTagged())
            {
                _multiplierAnimationsStack.ForEach(animation => animation.Dispose());
                _multiplierAnimationsStack.Clear();
            }
        }
    }
}
