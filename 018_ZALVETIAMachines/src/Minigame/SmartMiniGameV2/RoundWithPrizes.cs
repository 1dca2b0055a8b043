/*
 * Abstract base for rounds where picks add items to numbered prizes and the prize with the most
 * items wins. Subclasses decide how a response fills the prizes, how a restore message becomes a
 * queue of past responses, and how a selection is animated. Each StartSelectedAnimation call
 * subscribes handlers to the executor end event. During restore, the select handler dequeues and
 * replays the next stored response, so past picks play back one after another. When the queue
 * empties, the round becomes touchable again but prize items stay locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using ZALVETIA.Machines.Shared;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using Evtero.Xml;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public abstract class RoundWithPrizes : Round
    {
        /// <summary>
        /// Pending restore responses; it is null outside a restore, which makes HandleRestoreQueue
        /// do nothing after normal picks.
        /// </summary>
        private Queue<BonusLevelResponse> _restore;        
        protected List<Prize> Prizes { get; private set; }

        public int WinIndex
        {
            get
            {
                // The highest Level wins, and OrderByDescending is stable, so ties go to the prize
                // earliest in the list; for example levels [1, 3, 3] give index 1. First throws if
                // Prizes is empty.
                return
                    Prizes
                    .OrderByDescending(x => x.Level)
                    .First()
                    .Index;
            }
        }

        protected RoundWithPrizes(SlotsGame game, string path, XmlNode config, int roundId = 1)
            : base(game, path, config, roundId, ConfigReaderType.Default)
        {
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            _restore = CreateRestoreQueue(mBonusStartGameMessage);
            // Touch is disabled before the replay starts and re-enabled in RestoreEnded.
            SetRoundTouchable(false);
            HandleRestoreQueue();
        }

        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
        }
        
        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            FillUpPrizes(selection, response);
            LaunchSelectedAnimation(selection, response, isMinigameFinished);

            // General case animation
            m_executorStates.OnExecuteEnded += OnSelectExecuteEnded;
            // Each handler removes itself when it runs, so one subscription serves one execution
            // end.
            if (isMinigameFinished)
                m_executorStates.OnExecuteEnded += OnFinishExecuteEnded;
        }

        protected virtual void SelectExecuteEnded()
        {
            HandleRestoreQueue();
        }

        protected virtual void FinishExecuteEnded()
        {
            OnFinishAnimationCompleted();
        }

        protected virtual void RestoreEnded()
        {
            SetRoundTouchable(true);

            foreach (Prize prize in Prizes)
            {
                prize.SetItemsTouchable = false;
            }
        }

        protected abstract void FillUpPrizes(int selection, BonusLevelResponse response);
        protected abstract Queue<BonusLevelResponse> CreateRestoreQueue(BonusLevelResponse bonusMessage);
        protected abstract void LaunchSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false);

        protected void SetPrizes(IReadOnlyList<int> values)
        {
            // Replaces any previous prizes. Prize i takes values[i], and its text goes to the
            // scene object named by PrizeTextPattern with index i.
            this.Prizes = new List<Prize>(values.Count);
            for (int i = 0; i < values.Count; i++) 
            {
                this.Prizes.Add(new Prize(values[i], i));
                var awards_text = Scene.FindById<BitmapTextSceneObject>(string.Format(m_configReader.PrizeTextPattern, i));
                Utils.SetTextScaled(StringFormater.StringSeparatedByCommaFromNumber(values[i]), awards_text);
            }
        }
        
        protected static AbstractAction CreateExecutorAction(Action beginning)
        {
            AbstractAction action = new EmptyIntervalAction(0);
            Action done = null;
            // Both handlers are detached once the action is done, so the callback runs once per
            // subscription even if the action is reused.
            done = () =>
            {
                action.Beginning -= beginning;
                action.Done -= done;
            };
            
            action.Beginning += beginning;
            action.Done += done;

            return action;
        }
        
        private void OnSelectExecuteEnded(object sender, ExecuteArgs executeArgs)
        {
            m_executorStates.OnExecuteEnded -= OnSelectExecuteEnded;
            SelectExecuteEnded();
        }

        private void OnFinishExecuteEnded(object sender, ExecuteArgs executeArgs)
        {
            m_executorStates.OnExecuteEnded -= OnFinishExecuteEnded;
            FinishExecuteEnded();
        }
        
        private void HandleRestoreQueue()
        {
            if (_restore == null)
            {
                return;
            }

            // Replays one response per call; the next call comes from SelectExecuteEnded after
            // that replay's execution ends.
            if (_restore.Count > 0)
            {
                var item = _restore.Dequeue();
                StartSelectedAnimation(item.userSelection, item, false);
            }
            else
            {
                _restore = null;
                RestoreEnded();
            }   
        }

        protected class Prize : IDisposable
        {
            private readonly List<RoundItem> _items;

            public long Value { get; private set; }

            public int Index { get; private set; }

            /// <summary>
            /// A prize's level is the number of items added to it.
            /// </summary>
            public int Level { get { return this._items.Count; } }

            public int Selection { get; private set; }

            public Prize(long value, int index)
            {
                this.Index = index;
                this.Value = value;
                this._items = new List<RoundItem>();
            }

            public void AddItem(RoundItem item, int selection)
            {
                _items.Add(item);
                // Only the most recent selection is kept.
                this.Selection = selection;
            }

            public void SetItemsState(string state)
            {
                foreach (RoundItem item in _items)
                {
                    item.SetState(state);
                }
            }

            public bool ContainsItem(RoundItem item)
            {
                return _items.Contains(item);
            }

            public bool SetItemsTouchable
            {
                set { _items.ForEach(x => x.IsTouchable = value); }
            }

            #region IDisposable
            
            public void Dispose()
            {
                if (_items == null)
                {
                    return;                    
                }

                foreach (var item in _items.Where(c => c != null))
                {
                    item.Dispose();
                }
                _items.Clear();
            }
            #endregion
        }

        #region IDissposable
        public override void Dispose()
        {
            // The prize list and restore queue are cleared and dropped before the base round is
            // disposed.
            if (Prizes != null)
            {
                Prizes.Clear();
                Prizes = null;
            }

            if (_restore != null)
            {
                _restore.Clear();
                _restore = null;
            }

            base.Dispose();
        }
        #endregion
    }
}
