/*
 * Supplies the base register with a FootballGameClient built from the model and requester it is
 * given.
 */
using org.ElvoMex.Core.Model;
using SolreTec.Common.Internal.Client;

namespace RocketFootball.InternalFootball
{
    public class FootballGameClientRegister : AGameClientHandlerRegister
    {
        protected override IGameClientHandler CreateGameClientHandler(DynamicModel model, IGameClientMainRequester gameClient)
        {
            return new FootballGameClient(model, gameClient);
        }
    }
}
