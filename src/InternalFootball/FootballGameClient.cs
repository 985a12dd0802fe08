/*
 * Sends football game requests through a shared main requester and hands successful responses to a
 * list of response modules. Request wraps the football payload in a client request and adds the
 * token. By default it also adds a subscribe connection. It then checks each response before the
 * modules see it. ResponseHandle passes responses that arrive outside Request straight to the
 * modules. SetModel points every module at a new model.
 */
using System;
using System.Collections.Generic;
using UniRx;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketFootball.InternalFootball
{
    public class FootballGameClient : IGameClientHandler, IGameClientRequester<PFootballGameRequest>
    {
        private readonly List<AGameClientModule> _modules;
		
        public IGameClientMainRequester Client { get; set; }
		
        public FootballGameClient(DynamicModel model, IGameClientMainRequester client)
        {
            Client = client;

            // Only one module is registered; every response handler loops over this list.
            _modules = new List<AGameClientModule>
            {
                new GameClientFootballModule(model), 
            };
        }

        public void SetModel(DynamicModel model)
        {
            foreach (var module in _modules)
            {
                module.Model = model;
            }
        }
		
        public IObservable<PClientResponse> Request(PFootballGameRequest requestFootball,
            PClientRequest request = null,
            bool addConnection = true, int place = 0)
        {
            if (requestFootball == null)
            {
                throw new TcpException(ETcpExceptionType.RequestIsNull, "FootballGameRequest Request is null");
            }

            // The transaction id is replaced by the helper's result before use, and the same value
            // is passed to Client.Request below.
            requestFootball.Trx = InternalUtils.CheckAndGetTrx(requestFootball.Trx);
            requestFootball.Token = Client.GetToken();

            if (request == null)
            {
                request = new PClientRequest();
            }

            // Module and payload always overwrite any values on a caller-supplied request.
            request.Module = PModule.PGamesFootball;
            request.Football = requestFootball;
					
            // A connection the caller already set is kept; otherwise a subscription to the
            // football module is added unless addConnection is false.
            if (addConnection && request.Connection == null)
            {
                request.Connection = new PConnection
                {
                    Type = PRequestType.Subscribe,
                    Modules = {PModule.PGamesFootball}
                };
            }

            // Results are moved to the main thread. A missing payload or a non-Ok status becomes
            // an exception carrying that status, so modules only see successful responses.
            return Client.Request(request, requestFootball.Trx, false)
                .ObserveOnMainThread()
                .Select(res =>
                {
                    if (res.Football == null)
                    {
                        throw new TcpException(ETcpExceptionType.ResponseIsNull,
                            "FootballGameResponse is null");
                    }

                    if (res.Football.Status != PFootballStatus.Ok)
                    {
                        throw new GameTcpException<PFootballStatus>(res.Football.Status,
                            res.Football.StatusDescription);
                    }
                    
                    _modules.ForEach(m => { m.OnResponseHandler(res); });
                    return res;
                });
        }
		
        public void ResponseHandle(PClientResponse clientResponse)
        {
            // No status check is made here, unlike the responses from Request.
            _modules.ForEach(m => { m.OnResponseHandler(clientResponse); });
        }
		
        public IObservable<PClientResponse> RequestReconnect()
        {
            // Asks for game info and adds a subscription, using the same checks as Request.
            return Request(new PFootballGameRequest
            {
                Info = true
            }, null, true);
        }

        public IObservable<PClientResponse> RequestPin()
        {
            // Sends a request carrying only the module, with no payload, token or transaction id.
            // Its response skips the checks and the modules.
            return Client.Request(new PClientRequest
            {
                Module = PModule.PGamesFootball
            }, null, false);
        }
    }
}
