/*
 * Watches game events. When one carries a restart, it notifies the state machine and then, from a
 * path action, stores the active scene name under "ReturnGameScene" in the global model and
 * switches to the scene-select loading scene.
 */
using SolreTec;
using ZalmeNo.Internal.Proto.Stellar;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RocketFootball.Updaters
{
    public class FootballRestartEventController : Binder
    {
        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<PGameEvent>("OnGameEvent", OnGameEvent);
        }

        protected virtual void OnGameEvent(PGameEvent ev)
        {
            if (ev.Restart != null)
            {
                Settings.Fsm.Invoke("OnRestartEvent");
                Path = CPath.Create().Action(() =>
                {
                    Log.Error("RestartEventController.OnGameEvent: Restarting scene");
                    // Read before ChangeScene, while the active scene is still the game scene.
                    Settings.GlobalModel.Set("ReturnGameScene", SceneManager.GetActiveScene().name);
                    SceneLogger.ChangeScene(CommonUtils.SceneSelectGameLoad);
                });
            }
        }
    }
}
