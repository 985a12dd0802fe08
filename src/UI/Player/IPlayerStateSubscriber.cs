/*
 * Contract for views that are told of a seat's state changes.
 */
using RocketFootball.Data;

namespace RocketFootball.UI.Player
{
    public interface IPlayerStateSubscriber
    {
        void SetState(EFootballPlayerStateType state);
    }
}
