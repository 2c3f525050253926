/*
 * Analytics values naming the button click that led away from the previous screen; ScreenService
 * passes one with each screen change as screenPreviousNavAction. Values are numbered from zero in
 * declaration order, so inserting one shifts every later value.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum ScreenPreviousNavAction
    {
        click_main_button,
        click_settings_button,
        click_leaderboard_button,
        click_shop_button,
        click_moregames_button,
        click_logbook_button,
        click_logbook_back_button,
        click_profile_button,
        click_achievements_button,
        click_dice_selection_button,
        click_cup_selection_button,
        click_login_button,
        click_existing_account_button,
        click_validation_button,
        click_rules_button,
        click_credits_button,
        click_customer_support_button,
        click_pass_and_play_button,
        click_solo_button,
        click_online_button,
        click_pause_button,
        click_game_button,
        click_avatar_button,
        click_flag_button
    }
}
