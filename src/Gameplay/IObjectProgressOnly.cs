/*
 * Contract for objects driven only by a progress value.
 */
namespace RocketFootball.Gameplay
{
    public interface IObjectProgressOnly
    {
        void SetProgress(float progress);
    }
}
