/*
 * Analytics screen identifiers. ScreenService drives its timers from pause, ingame and
 * lobby_game_room: a game room restarts the table timer, ingame starts the game timers, pause
 * pauses them, and any other screen pauses all three.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum Screens
    {
        pause,
        credits,
        logbook,
        map,
        gamemode_selection,
        pass_and_play_setup,
        offline_game_setup,
        lobby,
        lobby_game_room,
        ingame,
        score,
        profile,
        achievements,
        dice_selection,
        cup_selection,
        avatar_selection,
        shop,
        leaderboard,
        nordadex_games,
        settings,
        rules,
        customer_support,
        authentification_flow_existingaccount,
        authentification_flow_signupemail,
        authentification_flow_login,
        authentification_flow_password,
        authentification_flow_loginpassword,
        authentification_flow_error,
        external_web_page,
        cross_promo
    }
}
