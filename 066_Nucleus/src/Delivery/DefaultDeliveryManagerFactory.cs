/*
 * Builds a delivery manager for a strategy type. Auto, Individual and Multiple each map to their
 * own strategy class, the observer goes to every strategy, and the log context goes to the manager
 * and to the Individual and Multiple strategies.
 */
namespace Nucleus.Delivery
{
  using System;
  using Nucleus.Logging;

  public static class DefaultDeliveryManagerFactory
  {
    public static IDeliveryManager<TPayload> Create<TPayload>(DeliveryStrategyType strategyType,
      IDeliveryObserver deliveryObserver, LogContext logContext)
    {
      IDeliveryStrategy<TPayload> deliveryStrategy;
      switch (strategyType)
      {
        case DeliveryStrategyType.Auto:
          deliveryStrategy = new AutoDeliveryStrategy<TPayload>(deliveryObserver);
          break;

        case DeliveryStrategyType.Individual:
          deliveryStrategy = new IndividualDeliveryStrategy<TPayload>(deliveryObserver, logContext);
          break;

        case DeliveryStrategyType.Multiple:
          deliveryStrategy = new MultipleDeliveryStrategy<TPayload>(deliveryObserver, logContext);
          break;

        // Any other enum value, including an undefined cast integer, throws
        // ArgumentOutOfRangeException.
        default:
          throw new ArgumentOutOfRangeException(nameof(strategyType), strategyType, null);
      }

      return new DefaultDeliveryManager<TPayload>(deliveryStrategy, logContext);
    }
  }
}
