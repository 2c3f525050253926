/*
 * Fills one row of the end-of-game results table from a player's game-over data. Prepare writes
 * the rank, avatar, display name, dudo and calza counts, score and remaining dice into the row's
 * UI elements. It then sizes and colours the row by rank, with first place taller and framed in
 * gold. Show and Hide only switch the row's GameObject on and off.
 */
using quarefen.VSS;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.PerudoServices;
using DG.Tweening;
using quarefen.tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EndGameResultLine : View<PlayerGameOverData>
{
    [SerializeField] private PerudoAvatarsData avatarSprites;

    [SerializeField] private TextMeshProUGUI positionText;
    [SerializeField] private Image avatar;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private Image[] dices;
    [SerializeField] private TextMeshProUGUI dudosText;
    [SerializeField] private TextMeshProUGUI calzasText;
    [SerializeField] private TextMeshProUGUI pointsText;

    [SerializeField] private Color colorGold;
    [SerializeField] private Color colorSilver;
    [SerializeField] private Color colorBronze;
    [SerializeField] private Color colorDefault;

    [SerializeField] private LayoutElement layoutElement;
    [SerializeField] private Image goldFrame;
    [SerializeField] private Image goldHighlight;

    public void Prepare(int position, PlayerGameOverData data)
    {
        positionText.text = "#" + position;
        // The avatar value in the player's settings selects the sprite from avatarSprites.
        avatar.sprite = avatarSprites[data.playerSettings.avatar].sprite;
        // Two stored names act as markers: when the name equals one of these literals, the shown
        // text comes from LanguageService instead, and any other name is shown as stored.
        if(data.playerSettings.name == "tutorial_player_name"){
            nameText.text = Services.Instance.GetService<LanguageService>().GetString("tutorial_player_name");
        }
        else if(data.playerSettings.name == "Unknown Pirate"){
            nameText.text = Services.Instance.GetService<LanguageService>().GetString("unknown_pirate");
        }
        else{
            nameText.text = data.playerSettings.name;
        }
        dudosText.text = data.successfullDudos.ToString();
        calzasText.text = data.successfullCalzas.ToString();
        pointsText.text = data.score.ToString();

        // One die image is shown per remaining die. If MAX_DICE_COUNT were 5 and leftDices 3,
        // images 0 to 2 would be active and 3 to 4 hidden. dices must hold at least MAX_DICE_COUNT
        // images.
        for (int i = 0; i < RulesEngine.MAX_DICE_COUNT; i++)
            dices[i].gameObject.SetActive(i < data.leftDices);

        // Only first place gets the taller row (250 against 150) and the gold frame and highlight.
        // Every other rank hides them explicitly.
        layoutElement.preferredHeight = position == 1 ? 250 : 150;
        goldFrame.gameObject.SetActive(position == 1);
        goldHighlight.gameObject.SetActive(position == 1);

        // Ranks 1 to 3 get gold, silver and bronze, at size 90 for first and 60 for the other two.
        // Rank 4 and above, and any value below 1, fall to the default colour at size 40.
        switch (position) {
            case 1:
                positionText.fontSize = 90;
                positionText.color = colorGold;
                break;
            case 2:
                positionText.fontSize = 60;
                positionText.color = colorSilver;
                break;
            case 3:
                positionText.fontSize = 60;
                positionText.color = colorBronze;
                break;
            default:
                positionText.fontSize = 40;
                positionText.color = colorDefault;
                break;
        }
    }

    public override void Show()
    {
        gameObject.SetActive(true);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
    }
}
