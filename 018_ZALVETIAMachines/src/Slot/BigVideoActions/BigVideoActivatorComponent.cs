/*
 * Finds the scene node with id "big_video_holder" and builds a BigVideoActivator on it, plus a
 * super-stack detector sized to the reel grid and told which icons are wild. GetSuperStackAction
 * turns a detected super stack into one interval action with three steps: a parallel start, a
 * delay as long as the video, and a parallel stop that mirrors the start. Load has to run before
 * ProcessEnvironment, because the stored context goes to the activator. ProcessEnvironment has to
 * run before GetSuperStackAction, because the video duration is read from BigVideoActivator while
 * the action is built.
 */
using Evtero.Components;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.BigVideoActions
{
    using System.Collections.Generic;
    using System.Linq;

    class BigVideoActivatorComponent : EnvironmentComponent
    {
        /// <summary>
        /// Id of the scene node the big video plays in; ProcessEnvironment searches the slot scene
        /// for it.
        /// </summary>
        protected const string BigVideoHolderId = "big_video_holder";

        private LoadContext _context;
        /// <summary>
        /// When false, GetSuperStackAction adds no play or stop sound for the stack's icon.
        /// </summary>
        private readonly bool _isPlayIconSound;

        public BigVideoActivator BigVideoActivator { get; private set; }
        
        public ViewReelsSuperStackDetector StackDetector { get; private set; }
        
        public BigVideoActivatorComponent(bool isPlayIconSound = true)
        {
            _isPlayIconSound = isPlayIconSound;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _context = context;
        }

        public override void ProcessEnvironment()
        {
            var bigVideoHolder = MachineEnvironment.SlotScene.FindById(BigVideoHolderId);
            BigVideoActivator = GetBigVideoActivator(_context, bigVideoHolder);

            // The grid is columns wide and rows high, and the smallest stack counted is a square
            // of rows by rows. A 5 by 3 slot gives a 5x3 area and a 3x3 minimum stack.
            Size slotSize = new Size(MachineEnvironment.SlotParams.SlotColumns, MachineEnvironment.SlotParams.SlotRows);
            Size minStackSize = new Size(MachineEnvironment.SlotParams.SlotRows, MachineEnvironment.SlotParams.SlotRows);
            StackDetector = GetStackDetector(minStackSize, slotSize);
        }

        protected virtual BigVideoActivator GetBigVideoActivator(LoadContext context, GameComponent bigVideoHolder)
        {
            return new BigVideoActivator(MachineEnvironment.ReelEngine, context, bigVideoHolder);
        }

        protected virtual ViewReelsSuperStackDetector GetStackDetector(Size minStackSize, Size reelAreaSize)
        {
            // The detector gets the index of every configured wild icon.
            return new ViewReelsSuperStackDetector(minStackSize, reelAreaSize, MachineEnvironment.SlotParams.WildIcons.Select(i => i.IconIndex).ToList());
        }

        /// <summary>
        /// Start, Stop and AnimationDuration all get the same position, icon and packed size, width
        /// times ten plus height. A 3 wide, 4 high stack passes 34.
        /// </summary>
        public AbstractIntervalAction GetSuperStackAction(SuperStackDescription superStack)
        {
            // The start calls are wrapped in lambdas, so the video starts only when the action
            // runs, not when it is built.
            var mainStack = new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() => BigVideoActivator.Start(superStack.Position.X, superStack.Position.Y, superStack.IconId, superStack.Size.Width * 10 + superStack.Size.Height), true)
            };

            var stop = new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() => BigVideoActivator.Stop(superStack.Position.X, superStack.Position.Y, superStack.IconId, superStack.Size.Width * 10 + superStack.Size.Height), true)
            };

            foreach (var ico in superStack.AdditionalIcons)
            {
                // Every extra icon of the stack plays its "repeated" animation while the video
                // plays, and the stop list halts it again.
                mainStack.Add(Line.StartAnimationOnIcon(MachineEnvironment.ReelEngine, ico.ReelId, ico.RowId, "repeated"));
                stop.Add(Line.StopAnimationOnIcon(MachineEnvironment.ReelEngine, ico.ReelId, ico.RowId, "repeated"));
            }

            if (_isPlayIconSound)
            {
                mainStack.Add(new PlaySoundAction(MachineEnvironment.IconModel.GetIconSound(superStack.IconId)));
                stop.Add(new StopSoundAction(MachineEnvironment.IconModel.GetIconSound(superStack.IconId)));
            }

            var start = new ParallelInterval(mainStack);

            var stopper = new ParallelInterval(stop);
            // The duration is read now, while the action is built, and cast to int, so any
            // fraction is dropped. Stop steps run only after that delay ends.
            return new SequenceInterval(start, new DelayAction((int)BigVideoActivator.AnimationDuration(superStack.Position.X, superStack.Position.Y, superStack.IconId, superStack.Size.Width * 10 + superStack.Size.Height)), stopper);
        }
    }
}
