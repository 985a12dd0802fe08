/*
 * Shows one player's seat on screen (balance, bet, error text and the win sequence) by reading and
 * listening to model fields keyed by the player index. PlayerDeviceUpdate assigns that index and
 * binds the change events, unbinding the old keys first whenever the device reports a different
 * index. Status changes go through OnPlayerStatusChanged to SetState, which pushes the state to
 * each child IPlayerStateSubscriber and to the timer skin. While a jackpot or new-ball overlay is
 * shown, incoming statuses are only remembered and the remembered one is applied when the overlay
 * hides. A win runs a timed path that holds back balance display updates until the counter
 * animation ends.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Core.Utils;
using org.ElvoMex.Tools.Anims.AnimCore;
using RocketFootball.Data;
using org.ElvoMex.Core.Path;
using RocketFootball.UI.State;
using RocketGame;
using RocketGame.Tools;
using RocketGame.UI.Players;
using SolreTec;
using SolreTec.Common.Device;
using SolreTec.Common.GameComponents.GameEvent.Popup;
using SolreTec.Common.Tools.Indexing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SolreTec.CommonUtils;

namespace RocketFootball.UI.Player
{
    public class FootballPlayer : AFootballStateBehaviour, IPlayerDeviceSubscriber
    {
        /// <summary>
        /// Starts at -1 so the first PlayerDeviceUpdate binds without unbinding anything.
        /// </summary>
        public int Index { get; private set; } = -1;
        // ui
        [SerializeField] private FootballPlayerTimer _timer;
        [SerializeField] private FootballPlayerInputAnim _inputAnim;
        [SerializeField] private PlayerPopupController _popups;

        [SerializeField] private Animator _winAnimRings;

        [SerializeField] private TMP_Text _tError;
        [SerializeField] private TMP_Text _tBet;
        [SerializeField] private TMP_Text _tKf;
        [SerializeField] private TMP_Text _tWin;
        [SerializeField] private GameObject _goError;

        [SerializeField] private TextMPCacheSetter _tBalance;
        [SerializeField] private RocketTextAnimCounterMP _tBalanceAnim;
        [SerializeField] private WinSumEffectAnim _winSumEffectAnim;

        [SerializeField] private FootballPlayerBorders _playerBorders;

        [SerializeField] private AxAnim _animBalanceBack;
        [SerializeField] private AxAnim _animBetBack;

        // state
        private long _balance; 
        /// <summary>
        /// Balance last shown and announced through OnLocalBalanceChange; it lags _balance during a
        /// win so the counter can animate from the old value.
        /// </summary>
        private long _balanceDisplayed;
        private EFootballPlayerStateType _footballStatus;
        /// <summary>
        /// State to restore when an overlay hides; while _isCachingStatus is true, model status
        /// changes are written here instead of being applied.
        /// </summary>
        private EFootballPlayerStateType _cacheStatus;
        private bool _isCachingStatus;

        /// <summary>
        /// Collected once in Awake, inactive children included, so subscribers added later never
        /// receive states.
        /// </summary>
        private List<IPlayerStateSubscriber> _playerStateSubscribers;
        
        private long Balance => Model.GetLong(Field(Index, "Balance"));
        private int Bet => Model.GetInt(Field(Index, "Bet"));
        private ZalmeNo.Internal.Proto.Stellar.PFootballBet FootballBet => Model.Get<ZalmeNo.Internal.Proto.Stellar.PFootballBet>(Field(Index, "FootballBet"));
        private string Currency => Model.GetString(Field(Index, "Currency"));
        /// <summary>
        /// When the effect component is assigned, the win sum is drawn by it and the plain win text
        /// is hidden.
        /// </summary>
        private bool WinEffect => _winSumEffectAnim != null;


        /// <summary>
        /// Lifecycle work is registered with the base class; UnBind also runs on destroy.
        /// </summary>
        public FootballPlayer()
        {
            AddAwake(AwakeThis);
            AddStart(StartThis);
            AddDestroy(UnBind);
        }

        private void AwakeThis()
        {
            // Must come before OnPlayerStatusChanged, because SetState iterates this list.
            _playerStateSubscribers = GetComponentsInChildren<IPlayerStateSubscriber>(true).ToList();
            // The argument is ignored; visibility is always read from the model.
            OnErrorVisibleChanged(false);
            OnPlayerStatusChanged();
        }

        protected void StartThis()
        {
            OnBetChanged();
            OnBalanceChanged();
            AutoBind("OnFormatRefresh", OnFormatRefresh);
        }

        protected void OnFormatRefresh()
        {
            OnBalanceChanged();
            Model.Refresh(Field(Index, "BetIndex"));
        }

        // status
        public void OnPlayerStatusChanged()
        {
            EFootballPlayerStateType footballStatus = Model.Get<EFootballPlayerStateType>(Field(Index, "Status"), EFootballPlayerStateType.Empty);
            // During an overlay only the latest status is kept, and the overlay handlers apply it
            // on hide.
            if (_isCachingStatus)
            {
                _cacheStatus = footballStatus;
                return;
            }
            switch (footballStatus)
            {
                // Ready is applied hard, so subscribers get it even when the state is already
                // Ready.
                case EFootballPlayerStateType.Ready :
                    SetState(footballStatus, true);
                    break;
                case EFootballPlayerStateType.Win:
                    // Keeps a repeated Win report from replaying the sequence while already in
                    // Win.
                    if (_footballStatus != EFootballPlayerStateType.Win) ShowWinAnim();
                    break;
                default:
                    SetState(footballStatus);
                    break;
            }
        }

        public void ShowWinAnim()
        {
            var footballBet = FootballBet;
            // Fails when the bet is null or its status is not Win; the player then falls back to
            // Ready and the case is logged.
            if (footballBet is not { Status: ZalmeNo.Internal.Proto.Stellar.PFootballBetStatus.Win })
            {
                SetState(EFootballPlayerStateType.Ready);
                Log.Error($"Player {Index} win event fail. NULL={footballBet is null}, Status={footballBet?.Status}");
                return;
            }
            Model.EventManager.Invoke("OnSoundManagerPlay", "you_win");
            SetState(EFootballPlayerStateType.Win);
            // With the block set, OnBalanceChanged still stores _balance but neither updates
            // _balanceDisplayed nor raises OnLocalBalanceChange.
            _tBalance.BlockSetText = true;
            _tKf.text = Text.Get("app.values.format.kf", new q<long>((long) footballBet.Kf));
            _tWin.text = SolreTec.GameUtils.GetFormattedValueString((long) footballBet.Win, Currency);
            // The counter duration is derived from the win amount, so bigger wins count up for a
            // different time.
            float timeTextAnim = FootballCfg.GetTimeCounterFromValue((float) footballBet.Win);

            // A fresh path is assigned to the inherited Path before the steps are queued.
            Path = CPath.Create();
            if (WinEffect)
            {
                _tWin.enabled = false;
                _winSumEffectAnim.Play(_tWin.text, 1f);
            }

            // Timeline: rings show at 0.13 s, status becomes WinInfo at 0.65 s, and the counter
            // starts at 2.15 s. For example, with timeTextAnim = 2, the rings hide and the block
            // lifts at 4.15 s.
            Path
                .Wait(0.13f)
                .Action(()=>_winAnimRings.SetBool("Show", true))
                .Wait(0.52f)
                .Action(() =>
                {
                    // This is written to the model rather than passed to SetState. If the Status
                    // change event fires, it lands in the default branch of OnPlayerStatusChanged.
                    Model.Set(Field(Index, "Status"), EFootballPlayerStateType.WinInfo);
                })
                .Wait(1.5f)
                .Action(() =>
                {
                    _tBalanceAnim.SetHardText(_balanceDisplayed);//текущее значение может отличаться на 1 тико от  последнего
                    _tBalanceAnim.SetTextAnim(timeTextAnim, _balance, Currency, 0f);
                    _animBalanceBack.Play();
                    _tBalanceAnim.ColorAnim(timeTextAnim);
                    // Splits the counter time 20/20/60 percent with a 1.1 peak; for example, 2 s
                    // gives 0.4, 0.4 and 1.2.
                    _tBalanceAnim.ScaleAnim(timeTextAnim*0.2f, timeTextAnim*0.2f, timeTextAnim*0.6f, 1.1f);
                })
                .Wait(timeTextAnim)
                .Action(() =>
                {
                    _winAnimRings.SetBool("Show", false);
                    _tBalance.BlockSetText = false;
                    // Display and real balance agree again, so later balance changes take the
                    // normal path.
                    _balanceDisplayed = _balance; 
                    Model.EventManager.Invoke("OnLocalBalanceChange", Index, _balance);
                });
        }

        public void SetBorderSettings(int playerAll, int indexThis)
        {
            _playerBorders.SetBorderSettings(playerAll, indexThis);
        }

        // control 
        protected void OnDeviceEvent(ECustomInputCode code, bool down)
        {
            // The code and the down flag are ignored, so any device event, press or release, shows
            // the input animation.
            ClickEvent(code);
        }
        // text

        protected void OnBalanceChanged()
        {
            long balance = Balance;
            _balance = balance;
            // While a win holds the display, only the stored balance moves.
            if (!_tBalance.BlockSetText)
            {
                _balanceDisplayed = balance;
                Model.EventManager.Invoke("OnLocalBalanceChange", Index, balance);
            }
			_tBalance.SetText(SolreTec.GameUtils.GetFormattedValueString(balance, Currency));
            // A zero or negative balance is drawn white at 80% alpha.
            _tBalance.SetColor(balance > 0 ? Color.white : Color.white.SetA(0.8f));
        }

        protected void OnErrorChanged(string text)
        {
            _tError.text = Text.Get(text);
        }

        protected void OnErrorVisibleChanged(bool errorVisible)
        {
            // Reads the key $"P{Index}ErrorVisible" directly, while the binding listens on
            // Field(Index, "ErrorVisible").
            _goError.SetActive(Model.GetBool($"P{Index}ErrorVisible"));
        }

        /// <summary>
        /// Only logs a non-null bet; nothing on screen changes.
        /// </summary>
        private void OnFootballBetChanged()
        {
            var bet = Model.Get<ZalmeNo.Internal.Proto.Stellar.PFootballBet>(Field(Index, "FootballBet"));
            if (bet != null)
            {
                Log.Info($"player {Index} BET={bet}");
			}
        }

        private void OnBetChanged()
        {
            var text = SolreTec.GameUtils.GetFormattedValueString(Bet, Currency);
            _tBet.text = text;
        }

        private void OnBetAnim()
        {
            _animBetBack.Play();
        }

        private void ClickEvent(ECustomInputCode code)
        {
            if (_inputAnim != null) _inputAnim.Show();
        }

        private void SetState(EFootballPlayerStateType playerState, bool hard = false)
        {
            // Redundant states are skipped unless hard. _footballStatus starts at the enum's
            // default, so a first SetState with that value does nothing unless hard.
            if (_footballStatus == playerState && !hard) return;
            _footballStatus = playerState;
            _playerStateSubscribers.ForEach(p=>p.SetState(_footballStatus));
            _timer.SetSkin(playerState);
        }

        private void OnJackpotShowChanged(bool show)
        {
            // Both overlays share _isCachingStatus and _cacheStatus; hiding either one ends
            // caching and restores whatever is cached.
            _isCachingStatus = show;
            if (show)
            {
                // Statuses arriving while the overlay is shown overwrite this, so hiding applies
                // the latest model status.
                _cacheStatus = _footballStatus;
                SetState(EFootballPlayerStateType.Jp);
                return;
            }
            SetState(_cacheStatus);
        }

        private void OnNewBallShowChanged(bool show)
        {
            _isCachingStatus = show;
            if (show)
            {
                _cacheStatus = _footballStatus;
                SetState(EFootballPlayerStateType.NewBall);
                return;
            }
            SetState(_cacheStatus);
        }

        /// <summary>
        /// Every key embeds Index, so binding must follow the index assignment, and UnBind must run
        /// with the same Index it was bound with.
        /// </summary>
        protected virtual void Bind()
        {
            Model.EventManager.Bind(OnChanged(Field(Index, "Status")), OnPlayerStatusChanged);
            Model.EventManager.Bind(OnChanged(Field(Index, "FootballBet")), OnFootballBetChanged);
            Model.EventManager.Bind(OnChanged(Field(Index, "Balance")), OnBalanceChanged);
            Model.EventManager.Bind(OnChanged(Field(Index, "Bet")), OnBetChanged);
            Model.EventManager.Bind<bool>(OnChanged(Field(Index, "JackpotShow")), OnJackpotShowChanged);
            
            Model.EventManager.Bind<string>(OnChanged(Field(Index, "Error")), OnErrorChanged);
            Model.EventManager.Bind<bool>(OnChanged(Field(Index, "ErrorVisible")), OnErrorVisibleChanged);
            Model.EventManager.Bind(Field(Index, "OnBetAnim"), OnBetAnim);
            
            Model.EventManager.Bind<ECustomInputCode, bool>(Event(Index, "DeviceBtn"), OnDeviceEvent);
        }

        /// <summary>
        /// Also runs on destroy; if no device ever assigned an index, it unbinds keys built with
        /// -1.
        /// </summary>
        protected virtual void UnBind()
        {
            Model.EventManager.UnBind(OnChanged(Field(Index, "Status")), OnPlayerStatusChanged);
            Model.EventManager.UnBind(OnChanged(Field(Index, "FootballBet")), OnFootballBetChanged);
            Model.EventManager.UnBind(OnChanged(Field(Index, "Balance")), OnBalanceChanged);
            Model.EventManager.UnBind(OnChanged(Field(Index, "Bet")), OnBetChanged);
            Model.EventManager.UnBind<bool>(OnChanged(Field(Index, "JackpotShow")), OnJackpotShowChanged);
            
            Model.EventManager.UnBind<string>(OnChanged(Field(Index, "Error")), OnErrorChanged);
            Model.EventManager.UnBind<bool>(OnChanged(Field(Index, "ErrorVisible")), OnErrorVisibleChanged);
            
            Model.EventManager.UnBind(Field(Index, "OnBetAnim"), OnBetAnim);
            Model.EventManager.UnBind<ECustomInputCode, bool>(Event(Index, "DeviceBtn"), OnDeviceEvent);
        }

        /// <summary>
        /// Left empty; visuals follow SetState and the subscribers instead.
        /// </summary>
        protected override void SetBetStatus()
        {
        }

        protected override void SetPlayStatus()
        {
        }

        protected override void SetLoseStatus()
        {
        }

        /// <summary>
        /// A repeated update with the same index does nothing; a new index moves every binding to
        /// the new keys.
        /// </summary>
        public void PlayerDeviceUpdate(APlayerDevice device)
        {
            if (Index != device.PlayerIndex)
            {
                if (Index >= 0)
                {
                    UnBind();
                }

                Index = device.PlayerIndex;
                
                Bind();
            }
            
        }
    }
}
