/*
 * Plays the serialized AxAnim whenever another component calls Show, with no other state.
 */
using org.ElvoMex.Tools.Anims.AnimCore;
using UnityEngine;

namespace RocketFootball.UI.Player
{
    public class FootballPlayerInputAnim: MonoBehaviour
    {
        [SerializeField] private AxAnim anim;

        public void Show()
        {
            anim.Play();
        }
    }
}
