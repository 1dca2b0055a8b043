using System;
using System.Threading;
using Slots.Common;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using Triggered = ZALVETIA.Machines.Slot.Events.SkipEvents.Triggered;

namespace ZALVETIA.Machines.Shared.Slot.Components.SkippableToken
{
    /// <summary>
    /// Tokens for the parts of a machine's flow the player may skip (a win's presentation): while one is held, a press
    /// on the footer's stop button (a stop, or the footer's skip) cancels it; the holder disposes it when its part ends.
    /// </summary>
    public class SlotSkippableTokenProvider : IListener<StopPressed>, IListener<Triggered>
    {
        private readonly IEventAggregator _eventAggregator;
        private SlotSkippableToken _current;

        public SlotSkippableTokenProvider(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public SlotSkippableToken GetSkippableToken()
        {
            _current?.Dispose();
            _current = new SlotSkippableToken(this);
            _eventAggregator.AddListener(this);
            return _current;
        }

        public void Handle(StopPressed message)
        {
            _current?.Skip();
        }

        public void Handle(Triggered message)
        {
            _current?.Skip();
        }

        private void Release(SlotSkippableToken token)
        {
            if (_current == token)
            {
                _current = null;
                _eventAggregator.RemoveListener(this);
            }
        }

        /// <summary>A skippable part's token, cancelled when the player skips it.</summary>
        public sealed class SlotSkippableToken : IDisposable
        {
            private readonly SlotSkippableTokenProvider _provider;
            private readonly CancellationTokenSource _source = new CancellationTokenSource();

            internal SlotSkippableToken(SlotSkippableTokenProvider provider)
            {
                _provider = provider;
                Token = _source.Token;
            }

            public CancellationToken Token { get; }

            internal void Skip()
            {
                _source.Cancel();
            }

            public void Dispose()
            {
                _provider.Release(this);
                _source.Dispose();
            }
        }
    }
}
