/*
 * Central string constants for dialog, feedback and status messages, so every caller uses the same
 * spelling. Values are mostly lower snake case, but a constant's name does not always predict its
 * value.
 */
namespace TorveLix.Perudo
{
    public static class Keys
    {
        public const string ACCOUNT_QUESTION = "account_question";
        public const string SIGN_IN = "signin";
        public const string YES = "yes";
        public const string NO = "no";
        /// <summary>
        /// errorConnect and successConnect use camelCase while most values use snake case; match
        /// the value exactly, not the style of the constant name.
        /// </summary>
        public const string ERROR_CONNECT = "errorConnect";
        public const string ERROR = "error";
        public const string OK = "ok";
        public const string SUCCESS_SUBSCRIBE = "success_subscribe";
        public const string VERIFY_MAIL = "verify_mail";
        public const string SUCCESS_CONNECT = "successConnect";
        /// <summary>
        /// The value passwordRecoverFail shares no words with RESTORE_PASSWORD_FAILED, so a text
        /// search for the constant name's words will not find it.
        /// </summary>
        public const string RESTORE_PASSWORD_FAILED = "passwordRecoverFail";
        public const string FEEDBACK_MAIL = "feedback_mail";
        public const string EMAIL_TAKEN = "email_taken";
        public const string EMAIL_NOT_REGISTERED = "email_not_registered";
        public const string LOGIN_NOT_REGISTERED = "login_not_registered";
        public const string VALIDATION_EMAIL_SENT = "validation_email_sent";
        public const string WAIT = "wait";
        public const string FEEDBACK_PASSWORD_GAME = "feedback_password_game";
        public const string FEEDBACK_EMPTY_GAME_NAME = "feedback_empty_game_name";
        /// <summary>
        /// The value is forfeiting_confirmation, not forfeit_confirmation; FORFEIT_GAME further
        /// down holds forfeit_game.
        /// </summary>
        public const string FORFEIT_CONFIRMATION = "forfeiting_confirmation";
        public const string FORFEITING = "forfeiting";
        public const string FORFEITING_GAME = "forfeiting_game";
        public const string GAME_ABORTED = "game_aborted";
        /// <summary>
        /// GAME_ABORTED_DETAILS and GAME_ABORTED_DETAIL further down hold the same string,
        /// game_aborted_detail, so both name one message, and changing either value alone would
        /// split them.
        /// </summary>
        public const string GAME_ABORTED_DETAILS = "game_aborted_detail";
        public const string QUIT = "quit";
        public const string CONNECTION_LOST = "connection_lost";
        public const string RECONNECTION_TRY = "reconnection_try";
        public const string NO_PLAYER_SELECTED = "no_player_selected";
        public const string GAME_STARTING_SOON = "game_starting_soon";
        public const string PLAYER_LEFT_DETAIL = "player_left_detail";
        public const string PLAYER_TIMEOUT_DETAIL = "player_timeout_detail";
        public const string LOCAL_PLAYER_TIMEOUT_DETAIL = "local_player_timeout_detail";
        public const string JOINING_GAME = "joining_game";
        public const string CANCEL = "cancel";
        public const string JOINING_GAME_FAIL = "joining_game_fail";
        public const string CREATING_GAME = "creating_game";
        public const string GAME_CREATION_FAIL = "game_creation_fail";
        public const string RESUME_GAME = "resume_game";
        public const string GAME_ABORTED_DETAIL = "game_aborted_detail";
        public const string INVITATIONAL_CREATED = "invitational_created";
        public const string INVITATIONAL_ACCEPTED_INVITE = "invitational_accepted_invite";
        public const string INVITATIONAL_RECEIVED_INVITE = "invitational_received_invite";
        /// <summary>
        /// WAITING_PLAYERS_START and WAITING_PLAYER_START differ only by one s in their values and
        /// are distinct keys.
        /// </summary>
        public const string WAITING_PLAYERS_START = "waiting_players_start";
        public const string WAITING_GAME_START = "waiting_game_start";
        public const string RESUME_ACTIVE = "resume_active";
        public const string FORFEIT_GAME = "forfeit_game";
        public const string RESTORE_PURCHASE_ACTION = "restore_purchase_action";
        public const string WAITING_PLAYER_START = "waiting_player_start";
        public const string LOADING_SHOP_INFO = "loading_shop_info";
        public const string UNLOCKED_DICE = "unlocked_dice";
        public const string UNLOCKED_CUP = "unlocked_cup";
        public const string UNLOCKED_AVATAR = "unlocked_avatar";
        public const string PLAYER_LEFT = "player_left";
        public const string PLAYER_TIMEOUT = "player_timeout";
        /// <summary>
        /// INVITE_PLAYERS holds the shorter value invite, and DEFAULT_PROFILE_NAME below holds
        /// unknown_pirate, so names and values diverge here too.
        /// </summary>
        public const string INVITE_PLAYERS = "invite";
        public const string BACK_MENU = "back_menu";
        public const string GAME_LOST = "game_lost";
        public const string DEFAULT_PROFILE_NAME = "unknown_pirate";
        public const string DEFAULT_GAME_NAME = "default_game_name";
        /// <summary>
        /// Both the name and the value use the spelling connexion.
        /// </summary>
        public const string CONNEXION_NEEDED_LOBBY = "connexion_needed_lobby";
        public const string TUTORIAL_PLAYER_NAME = "tutorial_player_name";
        public const string IAP_NOT_AVAILABLE = "iap_not_available";
        public const string DISCONNECTED = "disconnected";
        public const string DISCONNECTED_LOBBY = "disconnected_lobby";
        /// <summary>
        /// Separate keys exist for one waiting player and for several.
        /// </summary>
        public const string WAITING_1_PLAYER = "waiting_1_player";
        public const string WAITING_X_PLAYERS = "waiting_x_players";
    }
}
