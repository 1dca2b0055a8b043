/*
 * Builder shortcuts that register decorators with fixed priorities: throttling at -100, time
 * tracking at Int32.MinValue, network-error retry at -90 and server-error retry at -80. Each call
 * hands Decorate a factory, so a decorator is only built when that factory runs.
 */
using System;
using Telrania.Http.Decorators;

namespace Telrania.Http.Extensions
{
    public static class HttpServiceBuilderExtension
    {
        public static HttpServiceBuilder ThrottleRequests(this HttpServiceBuilder builder, int maxRequestCount)
        {
            builder.Decorate(service => new ThrottlingDecorator(service, maxRequestCount), -100);
            return builder;
        }

        public static HttpServiceBuilder TrackRequestsTime(this HttpServiceBuilder builder, ITimeTrackingLogger logger)
        {
            // The logger is checked here, at registration, rather than later when the factory
            // creates the decorator.
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
                
            builder.Decorate(service => new TimeTrackingDecorator(service, logger), Int32.MinValue);
            return builder;
        }

        public static HttpServiceBuilder RetryOnNetworkErrors(this HttpServiceBuilder builder,
            NoResponseRetryPolicy retryPolicy = null)
        {
            // The default policy is created inside the factory, so each run without a supplied
            // policy gets a fresh one with 3 attempts and a 100 ms baseline.
            builder.Decorate(
                service => new RetryHttpServiceDecorator(
                    service,
                    retryPolicy ?? new NoResponseRetryPolicy(maxRetryAttemptsCount: 3, delayBaselineMs: 100)),
                    decorationPriority: -90);
            return builder;
        }

        public static HttpServiceBuilder RetryOn500(this HttpServiceBuilder builder,
            ServerErrorsRetryPolicy retryPolicy = null)
        {
            // Same pattern as the network retry, with a default of 3 attempts and a 500 ms
            // baseline.
            builder.Decorate(
                service => new RetryHttpServiceDecorator(
                    service,
                    retryPolicy ?? new ServerErrorsRetryPolicy(maxRetryAttemptsCount: 3, delayBaselineMs: 500)),
                    decorationPriority: -80);
            return builder;
        }
    }
}
