/*
 * Keeps a pooled bar of jackpot items in step with the model's "Jackpots" list. It sorts the list
 * and moves keyed jackpots into the middle, and hides the bar when the list is empty. A game event
 * with a jackpot or global jackpot win finds the item with the matching id and shows the win on
 * it. For global wins it also raises "OnJackpotStarNeedFly". Each win stamps _lockTime, and for
 * the next 5 seconds UpdateList skips the refresh so the winning item keeps its display. While the
 * bar is enabled, a coroutine loops glow animations over the active items: forward, back again,
 * then a pause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Tools.Lists;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;

namespace RocketFootball.UI.Jp
{
    public class JackpotBarFootball : ItemsListPoolReactive<JackpotItemFootball, PEventJackpot>
    {
        /// <summary>
        /// The centre spacer stays active only while the list has fewer entries than this. With the
        /// default of 6, five jackpots show the spacer and six hide it.
        /// </summary>
        [SerializeField] private int _itemsForDisableCenter = 6;
        protected override string Field => "Jackpots";
        [SerializeField] private float _glowDelay = 0.3f;
        [SerializeField] private float _glowBetweenWaveBack = 0.3f;
        [SerializeField] private float _glowPause = 1f;

        [SerializeField] private RectTransform _emptySpaceForCenter;
        [SerializeField] private bool _setGlobalToCenter = true;

        public JackpotBarFootball()
        {
            // The glow loop runs only while the object is enabled: it starts on enable and all
            // coroutines stop on disable.
            AddEnable(OnEnableThis);
            AddDisable(OnDisableThis);
        }

        protected override void StartThis()
        {
            base.StartThis();
            
            // Backdating by 10 seconds puts the lock outside its 5-second window. Without it, the
            // field initializer's construction-time stamp would make early UpdateList calls skip
            // the refresh.
            _lockTime = DateTime.Now.Subtract(TimeSpan.FromSeconds(10));

            this.AutoBind<PGameEvent>(nameof(OnGameEvent), OnGameEvent);
        }

        private void OnEnableThis()
        {
            StartCoroutine(AnimGlow());
        }

        private void OnDisableThis()
        {
            StopAllCoroutines();
        }
        
        protected override void UpdateList()
        {
            var list = Model.Get<List<PEventJackpot>>("Jackpots");
            if (list == null || list.Count == 0)
            {
                Hide();
                return;
            }

            // Sorting happens only when some Order is set. If every Order is zero, the incoming
            // order is kept.
            if (list.Any(j => j.Order != 0))
            {
                list = list.OrderBy(jp => jp.Order).ToList();
            }

            if (_setGlobalToCenter)
            {
                // Splits the list into keyed and unkeyed jackpots. The keyed ones go into the
                // middle of the rest in their current order. Example: 5 plain and 2 keyed gives
                // middle = 5/2 = 2, so the result is P P K K P P P.
                var jpList = list.Where(j => !string.IsNullOrEmpty(j.JpKey)).ToList();
                list = list.Where(j => string.IsNullOrEmpty(j.JpKey)).ToList();
                int middle = list.Count / 2;
                for (int i = 0; i < jpList.Count; i++)
                {
                    list.Insert(middle + i, jpList[i]);
                }
            }

            // True within 5 seconds of the last win handled in OnGameEvent.
            bool showOld = DateTime.Now - _lockTime < TimeSpan.FromSeconds(5);

            // The bar is re-shown only if a pooled item is already active. This still happens
            // during the lock window.
            if (GetListUI.Any(i => i.gameObject.activeSelf))
            {
                Show();
            }
            
            // During the lock window the list, the min-bet flag and the spacer are all left as
            // they are.
            if (showOld) return;

            bool hasMinBet = list.Any(i => i.MinBet != 0);

            Model.Set("MinBetPanelActive", hasMinBet);

            RefreshList(list);

            // The high sibling index keeps the spacer after the refreshed items.
            if (_emptySpaceForCenter != null)
            {
                _emptySpaceForCenter.SetSiblingIndex(999);
                _emptySpaceForCenter.gameObject.SetActive(list.Count < _itemsForDisableCenter);
            }
        }

        public void Hide()
        {
            Model.Set("JackpotPanelActive", false);
            gameObject.SetActive(false);
        }

        public void Show()
        {
            Model.Set("JackpotPanelActive", true);
            gameObject.SetActive(true);
        }
        
        private DateTime _lockTime = DateTime.Now;

        protected virtual void OnGameEvent(PGameEvent ev)
        {
            ulong jackpotId = 0;
            long win = 0;
            PEventJackpot jp = null;
            
            // If an event carries both kinds, the regular jackpot takes priority.
            if (ev.Jackpot != null)
            {
                jackpotId = ev.Jackpot.Jackpot.JackpotId;
                win = ev.Jackpot.Amount;
                jp = ev.Jackpot.Jackpot;
            }
            else if (ev.GlobalJackpot != null)
            {
                jackpotId = ev.GlobalJackpot.Jackpot.JackpotId;
                win = ev.GlobalJackpot.Amount;
                jp = ev.GlobalJackpot.Jackpot;
            }
            else
            {
                return;
            }
            
            var jackpotItem = GetListUI.Find(i => i.JackpotId == jackpotId);
            // An unknown id is logged and leaves the lock untouched, so later list updates still
            // refresh.
            if (jackpotItem == null)
            {
                Log.Error($"Jackpot with index {jackpotId} not found");
                return;
            }
            
            // Opens the 5-second window in which UpdateList does not overwrite the win display.
            _lockTime = DateTime.Now;
            jackpotItem.SetWin(win, (long)jackpotId);
            
            if (ev.GlobalJackpot != null)
            {
                // The item's world position and the jackpot data go with the event so listeners
                // can start the effect from this item.
                Model.EventManager.Invoke("OnJackpotStarNeedFly", jackpotItem.transform.position, jp, ev.GlobalJackpot.ShopName);
            }
        }

        public bool testCJP;
        
        IEnumerator AnimGlow()
        {
            while (true)
            {
                for (int i = 0; i < GetListUI.Count; i++)
                {
                    if (GetListUI[i].GameObject.activeSelf)
                    {
                        if (GetListUI[i].GlowAnim != null)
                        {
                            GetListUI[i].GlowAnim.Play();
                        }
                        // The delay follows only active items, so hidden pooled items add no gap
                        // to the wave.
                        yield return new WaitForSeconds(_glowDelay);
                    }
                }

                yield return new WaitForSeconds(_glowBetweenWaveBack);
                
                // The backward pass runs only with two or more active items, so a single item
                // doesn't glow twice in a row.
                if (GetListUI.Count(obj => obj.GameObject.activeSelf) > 1)
                {
                    for (int i = GetListUI.Count - 1; i >= 0; i--)
                    {
                        if (GetListUI[i].GameObject.activeSelf)
                        {
                            if (GetListUI[i].GlowAnim != null)
                            {
                                GetListUI[i].GlowAnim.Play();
                            }

                            yield return new WaitForSeconds(_glowDelay);
                        }
                    }
                }

                yield return new WaitForSeconds(_glowPause);
            }
        }
    }
}
