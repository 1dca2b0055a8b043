/*
 * Attaches handlers that run an action once and then stay detached, for several delegate shapes.
 * The caller passes how to add and remove the handler, and the event arguments are discarded.
 */
using System;

namespace Evtero.Ext.Utils
{
   public static class EventUtils
   {
      public static void SubscribeFireOnceEvent(Action<EventHandler> subscribe, Action<EventHandler> unSubscribe, Action perform)
      {
         // Set to null first so the lambda can refer to itself when unsubscribing; the other
         // overloads use the same pattern.
         EventHandler act = null;
         act = (a, b) =>
         {
            // Unsubscribing before perform means the handler is already detached even if perform
            // throws or raises the same event again.
            unSubscribe(act);
            perform();
         };
         subscribe(act);
      }
      public static void SubscribeFireOnceEvent(Action<Action> subscribe, Action<Action> unSubscribe, Action perform)
      {
         Action act = null;
         act = () =>
           {
              unSubscribe(act);
              perform();
           };
         subscribe(act);
      }
      public static void SubscribeFireOnceEvent<T>(Action<Action<T>> subscribe, Action<Action<T>> unSubscribe, Action perform)
      {
         Action<T> act = null;
         act = (T a) =>
         {
            unSubscribe(act);
            perform();
         };
         subscribe(act);
      }

      public static void SubscribeFireOnceEvent<T1, T2>(Action<Action<T1, T2>> subscribe, Action<Action<T1, T2>> unSubscribe, Action perform)
      {
         Action<T1, T2> act = null;
         act = (T1 a, T2 b) =>
         {
            unSubscribe(act);
            perform();
         };
         subscribe(act);
      }

      public static void SubscribeFireOnceEvent<T1, T2, T3>(Action<Action<T1, T2, T3>> subscribe, Action<Action<T1, T2, T3>> unSubscribe, Action perform)
      {
         Action<T1, T2, T3> act = null;
         act = (T1 a, T2 b, T3 c) =>
         {
            unSubscribe(act);
            perform();
         };
         subscribe(act);
      }
   }
}
