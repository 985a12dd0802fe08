/*
 * Applies football server responses to the dynamic model. Each response stamps the success time
 * and updates events. If it carries a football payload, the module checks that the payload's state
 * is not older than the stored one; an older state is swapped for the stored state and the rest of
 * the payload is skipped. Otherwise info, bets, jackpots and state are written in that order. Any
 * exception is logged and swallowed, so steps applied before it stay in the model.
 */
using System;
using System.Linq;
using SolreTec.Common.Internal.Client;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Settings;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketFootball.InternalFootball
{
    public class GameClientFootballModule : AGameClientModule
    {
        public GameClientFootballModule(DynamicModel model) : base(model) { }

        private int _stateWithErrorSame;
        
        public override void OnResponseHandler(PClientResponse res)
        {
            try
            {
                Model.Set("LastSuccessResponseTime", DateTime.Now);
                UpdateEvents(res.Event);
                
                if (res.Football != null)
                {
                    bool resStateWithoutError = true;
                    if(res.Football.State != null)
                    {
                        resStateWithoutError = CheckState(res.Football.State);
                        if (!resStateWithoutError)
                        {
                            res.Football.State = Model?.Get("State", res.Football.State) ?? res.Football.State;
                        }
                    }
                    if (resStateWithoutError)
                    {
                        if (res.Football.Info != null)
                        {
                            Model.Set("VideoUrl", res.Football.Info.BannerUrl);
                            Model.Set("BetDefault",  (int)res.Football.Info.DefaultBet);

                            UpdateInfo(res.Football.Info.StateName, res.Football.Info.ValueFormat,
                                res.Football.Info.Language);
                            
                            UpdateFlagLogo(res.Football.Info.DisableLogo);

                            UpdateClientFlags(res.Football.Info.Flags.ToList());
                            UpdateReferrer(res.Football.Info.Referrer);
                            UpdateHomePlayFlags(res.Football.Info.IsLightBlockHomePlay, res.Football.Info.IsHardBlockHomePlay);
                        }
                        // Expired responses, and missing or empty bet lists, leave the previously
                        // stored bets in place.
                        if (!res.IsExpired && res.Football.Bets != null && res.Football.Bets.Count > 0)
                        {
                            Model.Set("FootballPlayerBets", res.Football.Bets.ToList());
                        }
                        if (res.Football.Jackpots != null)
                        {
                            UpdateJackpot(res.Football.Jackpots.Jackpots.ToList());
                        }
                        if (res.Football.State != null)
                        {
                            UpdateState(res.Football.State);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"Response Handle Error: {e}, stackTrace: {e.StackTrace}");
            }
        }

        private void UpdateHomePlayFlags(bool isLightBlockHomePlay, bool isHardBlockHomePlay)
        {
            // Home-play flags go to the global model, not to this module's model.
            GlobalModel.Set("IsLightBlockHomePlay", isLightBlockHomePlay);
            GlobalModel.Set("IsHardBlockHomePlay", isHardBlockHomePlay);
        }
        
        private void UpdateState(PFootballState stateNew)
        {
            // A zero or negative interval keeps the earlier TickTime.
            if (stateNew.TickInterval > 0)
            {
                Model.Set("TickTime", (long) stateNew.TickInterval);
            }

            Log.Debug($"<color=white>KF:[{stateNew?.Value}]</color>\nState: [{stateNew}]");
            Model?.Set("State", stateNew);
        }
        
        /// <summary>
        /// Only a strictly older CurrentTime is rejected. Equal times pass, a null lookup result
        /// passes, and any exception during the check also counts as passing.
        /// </summary>
        private bool CheckState(PFootballState stateNew)
        {
            try
            {
                PFootballState currentState = Model?.Get("State", stateNew);
                if (currentState == null)
                {
                    return true;
                }

                return !(stateNew.CurrentTime < currentState.CurrentTime);
            }
            catch (Exception)
            {
                return true;
            }
        } 
    }
}
