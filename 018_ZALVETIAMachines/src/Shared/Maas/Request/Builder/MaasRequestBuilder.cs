using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using Slots.Common;
using XLog;
using CommonStartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;
using StartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;

namespace ZALVETIA.Machines.Shared.Maas.Request.Builder
{
    /// <summary>
    /// Builds a route's request: the server's answer becomes the route's model (through the
    /// providers the machine registers) and is kept as the current model; the steps added decide
    /// what else happens: the guid is let go after an answer, the model is adapted to the engine's
    /// spin or start response, sent to the listeners, and a failure is logged.
    /// </summary>
    public class MaasRequestBuilder<TModel, TResponse, TDto> where TModel : class
    {
        private static readonly Logger Logger = LogManager.Default.GetLogger("MaasRequest");

        private readonly string _route;
        private readonly Func<TDto, Task<TResponse>> _request;
        private readonly IProviderFactory _providerFactory;
        private readonly IComponentContext _context;
        private readonly IEventAggregator _eventAggregator;
        private readonly IRequestGuidManager _requestGuidManager;
        private bool _clearGuid;
        private bool _sendMessage;
        private bool _logExceptions;
        private Func<TModel, object> _adapt = model => model;
        private string _nextRoute;

        public MaasRequestBuilder(string route, Func<TDto, Task<TResponse>> request, IProviderFactory providerFactory,
            IComponentContext context, IEventAggregator eventAggregator, IRequestGuidManager requestGuidManager)
        {
            _route = route;
            _request = request;
            _providerFactory = providerFactory;
            _context = context;
            _eventAggregator = eventAggregator;
            _requestGuidManager = requestGuidManager;
        }

        /// <summary>
        /// The route's guid is kept until the server answers, so a repeated request is the same one.
        /// </summary>
        public MaasRequestBuilder<TModel, TResponse, TDto> WithCommonDecorators()
        {
            _clearGuid = true;
            return this;
        }

        /// <summary>
        /// The route hands back the model as the engine's spin response.
        /// </summary>
        public MaasRequestBuilder<TModel, TResponse, TDto> WithSpinAdapt()
        {
            _adapt = model => _providerFactory.GetProvider<TModel, SpinResponse>().ConvertObject(model);
            return this;
        }

        /// <summary>
        /// The route hands back the model as the engine's start response (through the common start
        /// response the machine's providers make); both forms are kept by the start game response provider.
        /// </summary>
        public MaasRequestBuilder<TModel, TResponse, TDto> WithStartGameAdapt()
        {
            _adapt = model =>
            {
                var common = _providerFactory.GetProvider<TModel, CommonStartGameResponse>().ConvertObject(model);
                // The start's balance is the user's status the slot game takes from a start (a machine's start
                // provider hands on the session's, which no MAAS start has set yet).
                if (model is IUserBalanceResponse balance)
                {
                    common.userStatus = new ReelsEngine.BaseGame.ReelNetAPI.UserStatusModel
                    {
                        BalanceInCoins = balance.BalanceInCoins, Experience = common.userStatus?.Experience ?? 0,
                    };
                }
                var response = _providerFactory.GetProvider<CommonStartGameResponse, StartGameResponse>().ConvertObject(common);
                if (_context.TryResolve<DefaultStartGameResponseProvider>(out var starts))
                {
                    starts.PushNext(common, response);
                }

                return response;
            };
            return this;
        }

        /// <summary>
        /// The route's model is sent to its listeners.
        /// </summary>
        public MaasRequestBuilder<TModel, TResponse, TDto> WithEventAggregatorMessage()
        {
            _sendMessage = true;
            return this;
        }

        /// <summary>
        /// A failed request is logged with its route before it goes on to the caller.
        /// </summary>
        public MaasRequestBuilder<TModel, TResponse, TDto> WithCommonExceptionsHandlers()
        {
            _logExceptions = true;
            return this;
        }

        public IMaasRequest Build()
        {
            return new MaasRequest(this);
        }

        public void BuildAndRegister(MaasRequestRouteConfiguration configuration)
        {
            configuration.Register(Build());
        }

        private async Task<object> ExecuteAsync(object dto, CancellationToken token)
        {
            try
            {
                var response = await _request(dto is TDto typed ? typed : default).ConfigureAwait(false);
                // A machine closed while its request was out handles nothing of the answer (nor of a failure, below).
                token.ThrowIfCancellationRequested();
                if (_clearGuid)
                {
                    _requestGuidManager.Clear(_route);
                }

                return Process(response);
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
                throw new OperationCanceledException(token);
            }
            catch (Exception e) when (_logExceptions)
            {
                Logger.Error("The request of the route " + _route + " failed", e);
                throw;
            }
        }

        /// <summary>The route's answer as its model: kept as the current one, sent on where asked, adapted.</summary>
        private object Process(TResponse response)
        {
            var model = _providerFactory.GetProvider<TResponse, TModel>().ConvertObject(response);
            _nextRoute = (model as IRouteResponse)?.NextRoute;
            if (_context.TryResolve<IWritableResponseProvider<TModel>>(out var models))
            {
                models.PushNext(model);
            }

            if (_sendMessage)
            {
                _eventAggregator.SendMessage(model);
            }

            return _adapt(model);
        }

        private class MaasRequest : IMaasRequest
        {
            private readonly MaasRequestBuilder<TModel, TResponse, TDto> _builder;

            public MaasRequest(MaasRequestBuilder<TModel, TResponse, TDto> builder)
            {
                _builder = builder;
            }

            public string Route => _builder._route;

            public string NextRoute => _builder._nextRoute;

            public Task<object> ExecuteAsync(object dto, CancellationToken token) => _builder.ExecuteAsync(dto, token);

            public bool TryProcess(object response, out object result)
            {
                result = response is TResponse typed ? _builder.Process(typed) : null;
                return response is TResponse;
            }
        }
    }
}
