/*
 * Presents one player in the result of a dudo challenge. Show(player) resets the scales of infos
 * and ribbon, fills the avatar, ribbon name and ribbon colour, hides the glow and then shows the
 * slider. Animate then tweens with DOTween toward a winner pose or a loser pose, and Hide shrinks
 * the glow while hiding. Animate depends on the scales Show sets, so Show should come first.
 */
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices;
using DG.Tweening;
using quarefen;
using quarefen.tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using quarefen.VSS;

namespace TorveLix.Perudo
{
    namespace Game
    {
        namespace UI
        {
            public class DudoResultPlayer : ContentSlider
            {
                [Header("Player")]
                [SerializeField] private Image avatar;
                [SerializeField] private PerudoAvatarsData avatarSprites;
                [SerializeField] private Image ribbonColor;
                [SerializeField] private TextMeshProUGUI ribbonName;
                [Header("Win/Loose")]
                [SerializeField] public Transform infos;
                [SerializeField] public Transform ribbon;
                [SerializeField] private Transform glow;

                public void Show(PlayerGraphicData player)
                {
                    // These are the starting scales Animate tweens from. A winner's infos grow
                    // from 0.9 to 1 and the ribbon shrinks from 1.1 to 1, while a loser's infos
                    // shrink from 0.9 to 0.7.
                    infos.localScale = Vector3.one * 0.9f;
                    ribbon.localScale = Vector3.one * 1.1f;
            
                    // With a null player, the avatar, name and colour keep whatever an earlier
                    // call set, but the scales and glow are still reset and the panel is still
                    // shown.
                    if(player != null)
                    {
                        avatar.sprite = avatarSprites[player.avatar].sprite;
                        // Same rule as the results rows: these two literal names are replaced by
                        // localized strings.
                        if(player.name == "tutorial_player_name"){
                            ribbonName.text = Services.Instance.GetService<LanguageService>().GetString("tutorial_player_name");
                        }
                        else if(player.name == "Unknown Pirate"){
                            ribbonName.text = Services.Instance.GetService<LanguageService>().GetString("unknown_pirate");
                        }
                        else{
                            ribbonName.text = player.name;
                        }
                        ribbonColor.color = player.color.color;
                    }

                    glow.gameObject.SetActive(false);
                    // Calls the parameterless Show that this class inherits from ContentSlider,
                    // not this overload.
                    Show();
                }
            
                public void Animate(bool isWinner)
                {
                    if(isWinner)
                    {
                        //'Winner' animation
                        infos.DOScale(Vector3.one, 1.5f).SetEase(Ease.OutElastic);
                        ribbon.DOScale(Vector3.one, 2.0f).SetEase(Ease.OutElastic);
                        // The glow restarts at zero scale and no rotation on each win. It then
                        // grows to twice its size in 0.5 s while turning 100 degrees about Z over
                        // 2 s.
                        glow.gameObject.SetActive(true);
                        glow.localScale = Vector3.zero;
                        glow.localRotation = Quaternion.identity;
                        glow.DOScale(Vector3.one * 2.0f, 0.5f).SetEase(Ease.OutCubic);
                        glow.DORotate(Vector3.forward * 100.0f, 2.0f).SetEase(Ease.OutCubic);
                    }
                    else
                    {
                        //'Loser' animation
                        infos.DOScale(Vector3.one * 0.7f, 1f).SetEase(Ease.OutBounce);
                    }
                }
            
                /// <summary>
                /// Declared with new rather than override, so a call made through a ContentSlider
                /// reference runs only the base Hide and leaves the glow as it is. The glow shrink
                /// starts here, and the base Hide runs at once without waiting for it.
                /// </summary>
                public new void Hide()
                {
                    glow.DOScale(Vector3.zero, 0.2f).SetEase(Ease.InBack);
                    base.Hide();
                }
            }
        }
    }
}
