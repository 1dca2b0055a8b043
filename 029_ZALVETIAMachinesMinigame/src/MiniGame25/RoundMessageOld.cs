/*
 * A round message whose main values live in a string-keyed property bag, so the typed properties
 * and GetPropertyValue/SetValue read and write the same entries. The constructor seeds every
 * bag-backed property except States and SelectionArgs, which read as null until set. Storing a
 * boxed value of another type under a typed key, for example an int under "TotalWin", makes that
 * typed getter throw when it unboxes.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions;
using MinigameEngine.Infrastructure.Messaging;

namespace ZALVETIA.Machines.Minigame.MiniGame25
{
    [Obsolete("Old Engine Do not use. Only for BunnyBarn support.")]
    public class RoundMessageOld : IRoundMessage, ISharingMessage
    {
        /// <summary>
        /// Uses the default string comparer, so keys are ordinal and case-sensitive.
        /// </summary>
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public RoundMessageOld()
        {
            DynamicActions = new Dictionary<string, AbstractAction>();
            TotalWin = 0;
            SelectedValue = 0;
            OtherValues = new List<object>();
            // Picks defaults to 1, so a fresh message counts as having picks left when MiniGameOld
            // decides whether to start a round.
            Picks = 1;
            IsShare = false;
            IsRestore = false;

            // RoundOld runs the execute method named after Result, so a default message runs
            // PlayerSelection.
            Result = MessageResult.PlayerSelection;
        }

        /// <summary>
        /// One shared mutable instance; anything set through Empty is seen by every later user of
        /// it.
        /// </summary>
        private static readonly RoundMessageOld EmptyMessage = new RoundMessageOld();

        public static RoundMessageOld Empty
        {
            get { return EmptyMessage; }
        }

        public long TotalWin
        {
            get { return (long)GetPropertyValue("TotalWin"); }
            set { SetValue("TotalWin", value); }
        }

        public long SelectedValue
        {
            get { return (long)GetPropertyValue("SelectedValue"); }
            set { SetValue("SelectedValue", value); }
        }

        public IEnumerable<object> OtherValues
        {
            get { return (IEnumerable<object>)GetPropertyValue("OtherValues"); }
            set { SetValue("OtherValues", value); }
        }

        /// <summary>
        /// This and the other auto-properties below live outside the bag, so GetPropertyValue
        /// cannot see them.
        /// </summary>
        public IEnumerable<object> AllValues { get; set; }

        public int Picks
        {
            get { return (int)GetPropertyValue("Picks"); }
            set { SetValue("Picks", value); }
        }

        public bool SetPicksManually { get; set; }

        public bool IsShare
        {
            get { return (bool)GetPropertyValue("IsShare"); }
            set { SetValue("IsShare", value); }
        }

        public bool IsRestore
        {
            get { return (bool)GetPropertyValue("IsRestore"); }
            set { SetValue("IsRestore", value); }
        }

        public MessageResult Result { get; set; }
        public string Name { get; set; }

        public SelectionEventArgs SelectionArgs
        {
            get { return (SelectionEventArgs)GetPropertyValue("SelectionArgs"); }
            set { SetValue("SelectionArgs", value); }
        }

        /// <summary>
        /// A missing key gives null instead of throwing.
        /// </summary>
        public object GetPropertyValue(string key)
        {
            if (!_properties.ContainsKey(key))
            {
                return null;
            }
            return _properties[key];
        }

        /// <summary>
        /// Adds the key or overwrites it, so repeated sets never throw.
        /// </summary>
        public void SetValue(string key, object value)
        {
            if (_properties.ContainsKey(key))
            {
                _properties[key] = value;
            }
            else
            {
                _properties.Add(key, value);
            }
        }

        /// <summary>
        /// The selected index is kept under its own key, so GetSelection returns null until
        /// ApplySelection has run and the boxed int afterwards.
        /// </summary>
        public void ApplySelection(int index)
        {
            SetValue("currentSelectedIndex", index);
        }

        public object GetSelection()
        {
            return GetPropertyValue("currentSelectedIndex");
        }

        public Dictionary<string, AbstractAction> DynamicActions { get; private set; }
        public IEnumerable<string> States
        {
            get { return (IEnumerable<string>)GetPropertyValue("States"); }
            set { SetValue("States", value); }
        }

        public bool IsRemoveFromDelayRounds { get; set; }
        public bool Force { get; set; }
    }
}
