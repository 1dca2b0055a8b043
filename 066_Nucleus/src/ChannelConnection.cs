/*
 * Wraps an input channel and an output channel as a single channel whose Reader is the input and
 * whose Writer is the output, so a holder reads from one and writes to the other. Disposing calls
 * TryComplete on the writers of both channels. The static Create helpers only choose between the
 * same-type and the two-type form.
 */
using Nucleus.Channels;
using System;

namespace Nucleus {
   public static class ChannelConnection {
      public static ChannelConnection<TIn, TOut> Create<TIn, TOut>(Channels.Channel<TIn> input, Channels.Channel<TOut> output) {
         return new ChannelConnection<TIn, TOut>(input, output);
      }
      public static ChannelConnection<T> Create<T>(Channels.Channel<T> input, Channels.Channel<T> output) {
         return new ChannelConnection<T>(input, output);
      }
   }

   public class ChannelConnection<T> : Channels.Channel<T>, IDisposable {
      public Channels.Channel<T> Input { get; }
      public Channels.Channel<T> Output { get; }
      /// <summary>
      /// Reader is bound to input and Writer to output, so items written here are not read back
      /// through Reader unless the same channel is passed for both.
      /// </summary>
      public ChannelConnection(Channels.Channel<T> input, Channels.Channel<T> output) {
         Reader = input;
         Writer = output;
         this.Input = input;
         this.Output = output;
      }
      public void Dispose() {
         this.Input.Writer.TryComplete();
         this.Output.Writer.TryComplete();
      }
   }

   /// <summary>
   /// The base type arguments are given as TOut then TIn, which matches Writer on output and Reader
   /// on input.
   /// </summary>
   public class ChannelConnection<TIn, TOut> : Channels.Channel<TOut, TIn>, IDisposable {
      public Channels.Channel<TIn> Input { get; }
      public Channels.Channel<TOut> Output { get; }
      public ChannelConnection(Channels.Channel<TIn> input, Channels.Channel<TOut> output) {
         Reader = input;
         Writer = output;
         this.Input = input;
         this.Output = output;
      }
      /// <summary>
      /// Completes the input's writer as well as the output's, so both channels are closed for
      /// writing, not only the one this object writes to.
      /// </summary>
      public void Dispose() {
         this.Input.Writer.TryComplete();
         this.Output.Writer.TryComplete();
      }
   }
}
