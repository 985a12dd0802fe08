/*
 * Raises a drop event the first time each other participant in the current round shows a win while
 * the game is in Play. Bot lists are checked against a per-name history that is emptied whenever a
 * Bet state arrives, so each name can fire at most once per round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketFootball.Updaters
{
    public class FootballBotsEventsUpdater : Binder
    {
        private int _maxCount = 15;
        
        private Dictionary<string, HistoryPlayerBet> _history = new Dictionary<string, HistoryPlayerBet>();

        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<List<RoundBetInfo>>("OnBotsChanged", OnBotsChanged);
            AutoBind<PFootballState>("OnStateChanged", OnStateChanged);
        }

        public void OnStateChanged(PFootballState state)
        {
            if (state.GameState == PEventGameState.Bet)
            {
                _history.Clear();
            }
        }

        public void OnBotsChanged(List<RoundBetInfo> bots)
        {
            // Only the first 15 entries are examined, so in a list of 20 the last five are never
            // checked.
            for (int i = 0; i < Math.Min(bots.Count, _maxCount); i++)
            {
                var bot = bots[i];
                if(bot.IsCurrentDevice || bot.IsPlayer) continue;
                
                if(!_history.ContainsKey(bot.Name)) _history.Add(bot.Name, new HistoryPlayerBet()
                {
                    Name = bot.Name,
                    Win = false
                });

                // The flag is set even outside Play, so a win first seen during another phase
                // never fires later in that round; a missing State counts as Bet.
                if (bot.Win > 0 && !_history[bot.Name].Win)
                {
                    _history[bot.Name].Win = true;
                    if ((Model.Get<PFootballState>("State")?.GameState ?? PEventGameState.Bet) ==
                        PEventGameState.Play)
                        Settings.Invoke("OnManDropEvent", bot.Win, "", bot.Name);
                }
            }
        }

        class HistoryPlayerBet
        {
            public bool Win { get; set; }
            public string Name { get; set; }
            public bool Self { get; set; }
        }
        
    }
}
