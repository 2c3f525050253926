/*
 * Named string constants for API error codes, running from API001 to API033 with no gaps or
 * repeats in declaration order.
 */
namespace TorveLix.Perudo.Commons
{
    public static class ApiErrorCode
    {
        /// <summary>
        /// Each value is API followed by a zero-padded three-digit number; being const, the values
        /// are copied into compiled callers, so changing one requires recompiling the code that
        /// uses it.
        /// </summary>
        public const string BAD_FORMAT                  = "API001";
        public const string BAD_JSON                    = "API002";
        public const string MISSING_PARAM               = "API003";
        public const string NOT_FOUND                   = "API004";
        public const string BAD_OWNERSHIP               = "API005";
        public const string INVALID_VALUE               = "API006";
        /// <summary>
        /// Each *_CONFLICT constant has its own code, so an exact string comparison tells which
        /// kind of conflict occurred.
        /// </summary>
        public const string ACHIEVEMENT_CONFLICT        = "API007";
        public const string UNEXPECTED                  = "API008";
        public const string TOO_MANY_PARAMS             = "API009";
        public const string UNKNOWN_URI                 = "API010";
        public const string EMAIL_CONFLICT              = "API011";
        public const string PARTNER_LINK_CONFLICT       = "API012";
        public const string LOGIN_CONFLICT              = "API013";
        public const string LANG_CONFLICT               = "API014";
        public const string WEBCARD_CONFLICT            = "API015";
        public const string LEADERBOARD_CONFLICT        = "API016";
        public const string APP_CONFLICT                = "API017";
        /// <summary>
        /// INVALID_VALUE and FORBIDDEN_VALUE are separate codes, API006 and API018.
        /// </summary>
        public const string FORBIDDEN_VALUE             = "API018";
        public const string GAME_CONFLICT               = "API019";
        public const string FEATURE_CONFLICT            = "API020";
        public const string INSUFFICIENT_SCOPE          = "API021";
        public const string TAG_CONFLICT                = "API022";
        public const string MAX_SIZE                    = "API023";
        public const string BAD_CONTENT_TYPES           = "API024";
        public const string STEAM_APP_CONFLICT          = "API025";
        public const string PARTNER_LINK_ISSUES         = "API026";
        public const string OAUTH_ERROR                 = "API027";
        public const string SHOWCASE_INVALID_JSON       = "API028";
        public const string SHOWCASE_GAME_CONFLICT      = "API029";
        public const string SHOWCASE_INVALID_PUBLICATION = "API030";
        public const string BETATEST_KEYS_CONFLICT      = "API031";
        public const string S3_SIGNATURE_FAILURE        = "API032";
        /// <summary>
        /// TAGRECEIPT_CONFLICT holds the highest number, API033; a constant added after it keeps
        /// the sequence contiguous.
        /// </summary>
        public const string TAGRECEIPT_CONFLICT         = "API033";
    }
}
