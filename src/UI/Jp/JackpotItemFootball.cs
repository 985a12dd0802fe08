/*
 * One row of a jackpot list. SetData shows a jackpot's name and formatted amount and remembers its
 * id. SetWin replaces the amount with a translated win text and plays the win animation.
 */
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools.Anims.AnimCore;
using org.ElvoMex.Tools.Lists;
using SolreTec;
using TMPro;
using UnityEngine;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketFootball.UI.Jp
{
    public class JackpotItemFootball : MonoBehaviour, IListItem<PEventJackpot>
    {
        [SerializeField] private TMP_Text _tName;
        [SerializeField] private TMP_Text _tAmount;
        [SerializeField] private AxAnim _glowAnim;
        [SerializeField] private AxAnim _winAnim;

        /// <summary>
        /// Lets the list owner find the row for a jackpot; it changes only in SetData.
        /// </summary>
        public ulong JackpotId { get; private set; }
        public GameObject GameObject => gameObject;
        public AxAnim GlowAnim => _glowAnim;

        public void SetData(PEventJackpot jackpot)
        {
            JackpotId = jackpot.JackpotId;
            _tName.text = jackpot.Name;
            _tAmount.text = GameUtils.FormatValue(jackpot.Amount);
        }

        public void SetWin(long win, long jackpotId)
        {
            _tAmount.text = Text.Get("app.jackpot.win", GameUtils.FormatValue(win));
            _winAnim.Play();
        }
    }
}
