/*
 * Gathers named animations from a scene item's objects, plays them back and writes numbers into
 * the item's text. Each constructor resolves the item id with GetItem. For each state name, it
 * joins every child action stored under that key into one ParallelInterval, kept in a dictionary
 * by state name. GetAnimation hands out these stored actions, and SetItemText writes a
 * comma-separated number into every bitmap text under an item.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame10.MiniGame
{
    using ZALVETIA.Machines;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Scene.V2;
    using System;
    using System.Collections.Generic;

    internal class SelectedItem
    {
        /// <summary>
        /// The format string GetItem applies to an index. A pattern without a placeholder yields
        /// the same id for every index.
        /// </summary>
        public string SELECTION_PATTERN;
        private Dictionary<string, AbstractIntervalAction> m_itemActions = new Dictionary<string, AbstractIntervalAction>();

        public SelectedItem(ref SceneObject scene, string[] states, int id)
        {
            for (int i = 0; i < states.Length; i++)
            {
                List<AbstractIntervalAction> action = this.BuildItemActions(ref scene, this.GetItem(id), states[i]);
                // Dictionary.Add throws if a state name is repeated.
                this.m_itemActions.Add(states[i], new ParallelInterval(action));
            }
        }

        public SelectedItem(ref SceneObject scene, string[] states, string selectionPattern, int id = 0)
        {
            this.SELECTION_PATTERN = selectionPattern;
            for (int i = 0; i < states.Length; i++)
            {
                List<AbstractIntervalAction> action = this.BuildItemActions(ref scene, this.GetItem(id), states[i]);
                this.m_itemActions.Add(states[i], new ParallelInterval(action));
            }
        }

        public SelectedItem(ref SceneObject scene, string state, string selectionPattern, int id = 0)
        {
            this.SELECTION_PATTERN = selectionPattern;
            List<AbstractIntervalAction> action = this.BuildItemActions(ref scene, this.GetItem(id), state);
            this.m_itemActions.Add(state, new ParallelInterval(action));
        }

        public AbstractIntervalAction GetAnimation(string animation)
        {
            AbstractIntervalAction item;
            // An unknown name yields a new zero-length empty action, so callers combine it without
            // a null check. A known name returns the same stored instance on every call.
            return (!this.m_itemActions.TryGetValue(animation, out item) ? new EmptyIntervalAction(0) : item);
        }

        public void SetItemText(ref SceneObject scene, int selection, int text)
        {
            // The item is looked up by the given selection, not the constructor id. A missing item
            // leaves all text unchanged.
            SceneObject itemObject = scene.FindById<SceneObject>(this.GetItem(selection));
            if (itemObject != null)
            {
                foreach (BitmapTextSceneObject textObject in itemObject.FindByType<BitmapTextSceneObject>())
                {
                    textObject.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(text);
                }
            }
        }

        private List<AbstractIntervalAction> BuildItemActions(ref SceneObject scene, string itemId, string animation)
        {
            SceneObject itemObject = scene.FindById<SceneObject>(itemId);
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
            // A missing item gives an empty list, so that state becomes an empty ParallelInterval.
            if (itemObject != null)
            {
                foreach (SceneObject childObject in itemObject.FindByType<SceneObject>())
                {
                    var enumerator = childObject.Actions.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        // Only actions whose key equals the state name exactly are taken, from
                        // each object FindByType returns.
                        if (enumerator.Current.Key.Equals(animation))
                        {
                            actions.Add((AbstractIntervalAction)enumerator.Current.Value);
                        }
                    }
                }
            }
            return actions;
        }

        protected virtual string GetItem(int index) => 
            string.Format(this.SELECTION_PATTERN, index);
    }
}
