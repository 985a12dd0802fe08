/*
 * Requests football round info for the player count held in the model, then copies parts of the
 * reply into the model. History is stored only when it is non-empty, so an empty reply keeps the
 * previous list. Bots are converted with the client token and passed through UpdateList with the
 * round's unique id before being stored.
 */
using System.Linq;
using SolreTec.Common;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.Stellar;
using org.ElvoMex.Core.Games.Common;
using RocketFootball.Common;
using UnityEngine;

namespace RocketFootball.Updaters
{
    public class FootballGameUpdater : GameUpdater
    {
        private RocketBetInfoRoundList _betInfoRoundList = new RocketBetInfoRoundList();
        
        /// <summary>
        /// Resolved from the model on every access.
        /// </summary>
        private IGameClientRequester<PFootballGameRequest> Client =>
            Model.Get<IGameClientRequester<PFootballGameRequest>>("FootballGameClient");

        public override System.IObservable<PClientResponse> Request()
        {
            return Client.Request(new PFootballGameRequest() {Info = true},
                new PClientRequest()
                {
                    Module = PModule.PGamesFootball,
                    PlayersCount = new PPlayersCount()
                        {PlayerCount = (uint)Model.GetInt("PlayersCount")}
                }, true);
        }

        public override void ApplyResponse(PClientResponse res)
        {
            // A reply without football data returns here, before the ping is handled.
            if (res.Football == null)
            {
                Log.Warn($"res.Football IS NULL {res}");
                return;
            }

            if (res.Football.History is {Count: > 0})
                Model.Set("History", res.Football.History.ToList());

            if (res.Football.Bots != null)
                Model.Set("Bots", _betInfoRoundList.UpdateList(res.Football.State.UniqueId,
                    res.Football.Bots.Select(b => b.ToRocketBetInfo(GameClient.GetToken())).ToList()));
            
            if(res.Ping != null) PingHandle((long)res.Ping.Time);
        }
    }
}
