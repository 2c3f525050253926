/*
 * Wraps the player's saved PerudoProfile together with the logged-in REST user and the game
 * session, and exposes them as properties for the game. Setters write into the stored profile, set
 * HasModifications and raise change notifications. Cups, dice and avatars share one unlock
 * pipeline: CheckUnlockables compares their unlock levels against MapIndex, and Unlock records
 * them in the profile and reports an analytics event. Achievement counters are kept per id and
 * clamped to their objective. PerudoProfile converts to and from a flat string dictionary for
 * saving, and PerudoSettings picks a starting language from the device.
 */
using TorsaNix.RestApi;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices.Analytics;
using com.zenmerix;
using com.zenmerix.async;
using quarefen.services.analytics;
using quarefen.VSS;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices
{
    public class Profile
    {
        public Session SS_Session;
        public Player SS_Player;
        /// <summary>
        /// When set, this user's id and login name take priority over the stored profile values in
        /// UserId, UserName and SetPerudoProfile. IsAuthenticatedToRest is simply a non-null check
        /// on it.
        /// </summary>
        public TorsaNix.RestApi.User nordadexUser = null;

        public PerudoSettings perudoSettings;

        /// <summary>
        /// Most members below dereference this without a null check, so SetPerudoProfile has to run
        /// before they are used or they throw NullReferenceException.
        /// </summary>
        private PerudoProfile perudoProfile = null;

        public event Action OnAvatarChanged;
        public event Action OnMapIndexChanged;
        public event Action OnLastLogReadChanged;

        private PerudoCups cups;
        private PerudoDices dices;
        private PerudoAvatarsData avatars;

        public Profile(PerudoCups cups, PerudoDices dices, PerudoAvatarsData avatars)
        {
            this.cups = cups;
            this.dices = dices;
            this.avatars = avatars;
        }

        public bool IsAuthenticatedToRest
        {
            get
            {
                return nordadexUser != null;
            }
        }

        public int UserId
        {
            get
            {
                // Prefers the REST user's id and falls back to the id stored in the profile, which
                // is -1 on a fresh PerudoProfile.
                return nordadexUser != null ? nordadexUser.UserId : perudoProfile.associatedUserId;
            }
        }

        public string UserName
        {
            get
            {
                return nordadexUser != null ? nordadexUser.LoginName : perudoProfile.userName;
            }
        }

        public KarmaLevel Karma
        {
            get
            {
                if (SS_Player.karma == 100)
                    return KarmaLevel.VeryHigh;

                // Buckets karma in steps of 20: for example, karma 57 gives 57 / 20 = 2.85, which
                // floors to level 2. The value 100 is mapped to VeryHigh by the check above and
                // does not go through this division.
                return (KarmaLevel)Mathf.FloorToInt(SS_Player.karma / 20f);
            }
        }

        public int Rankscore
        {
            get
            {
                if (SS_Player != null)
                    return (int)SS_Player.rank_score;

                return -1;
            }
        }

        public string PlayerGUID
        {
            get
            {
                // Returns an empty string instead of null when no profile is loaded or the profile
                // has no id.
                return perudoProfile != null && perudoProfile.playerUniqueId != null ? perudoProfile.playerUniqueId : String.Empty;
            }
        }

        public void SetPerudoProfile(PerudoProfile perudoProfile)
        {
            // The logged-in REST identity overwrites the name and id of the incoming profile, so a
            // profile loaded from elsewhere takes on the current account.
            if (nordadexUser != null)
            {
                perudoProfile.userName = nordadexUser.LoginName;
                perudoProfile.associatedUserId = nordadexUser.UserId;
            }

            this.perudoProfile = perudoProfile;
            // Runs after the assignment because CheckUnlockables reads MapIndex from the stored
            // profile.
            CheckUnlockables();
            FireProfileChanged();
        }

        public bool IsTutoComplete
        {
            get
            {
                return perudoProfile.tutorialCompletion;
            }
            set
            {
                perudoProfile.tutorialCompletion = value;
                HasModifications = true;
            }
        }

        public int NordadexId
        {
            get
            {
                return perudoProfile.associatedUserId;
            }
        }

        /// <summary>
        /// Raises the log-read and map-index events and asks every cup, die and avatar to refresh
        /// its selection state. OnAvatarChanged is not raised here.
        /// </summary>
        void FireProfileChanged()
        {
            if (OnLastLogReadChanged != null)
                OnLastLogReadChanged();

            if (OnMapIndexChanged != null)
                OnMapIndexChanged();

            cups.cups.ForEach(c => c.FireSelectionChanged());
            dices.dices.ForEach(d => d.FireSelectionChanged());
            avatars.avatars.ForEach(a => a.FireSelectionChanged());
        }

        public PerudoProfile GetPerudoProfileForSave()
        {
            return perudoProfile;
        }

        public Dictionary<string, string> GetPerudoProfileForDistantSave()
        {
            // Produces the flat key/value form built by PerudoProfile.ToKeyValuePairs, which
            // CreateFromKeyValuePairs reads back.
            return perudoProfile.ToKeyValuePairs();
        }

        /// <summary>
        /// Every mutator in this class sets this to true. Nothing in this class resets it.
        /// </summary>
        public bool HasModifications { get; set; }

        public PerudoAvatar Avatar
        {
            get
            {
                return perudoProfile.avatar;
            }
            set
            {
                perudoProfile.avatar = value;
                // Every avatar is notified, not just the old and new ones, so each can re-evaluate
                // whether it is the selected one.
                avatars.avatars.ForEach(a => a.FireSelectionChanged());
                HasModifications = true;

                if (OnAvatarChanged != null)
                    OnAvatarChanged();
            }
        }

        /// <summary>
        /// Looks up the data entry for the current Avatar value through the avatars indexer.
        /// </summary>
        public PerudoAvatarsData.PerudoAvatarData AvatarData { get { return avatars[Avatar]; } }

        public PerudoCupType Cup
        {
            get
            {
                return perudoProfile.cup;
            }
            set
            {
                perudoProfile.cup = value;
                // Notifies all cups after the change, the same way the Die and Avatar setters
                // notify their own collections.
                cups.cups.ForEach(c => c.FireSelectionChanged());
                HasModifications = true;
            }
        }

        public PerudoDiceType Die
        {
            get
            {
                return perudoProfile.dice;
            }
            set
            {
                perudoProfile.dice = value;
                dices.dices.ForEach(d => d.FireSelectionChanged());
                HasModifications = true;
            }
        }

        public List<PerudoUnlockable> NotRewardedUnlocks
        {
            get
            {
                // Gathers cups, dice and avatars into one list because they share the
                // PerudoUnlockable base.
                var list = new List<PerudoUnlockable>();
                cups.cups.ForEach(c => list.Add(c));
                dices.dices.ForEach(d => list.Add(d));
                avatars.avatars.ForEach(a => list.Add(a));

                // Keeps items that were actually unlocked during play, not by default, and whose
                // reward has not yet been marked through SetRewarded.
                return list.Where(u => !u.IsUnlockedByDefault && !u.IsLocked && !u.WasRewarded).ToList();
            }
        }

        /// <summary>
        /// Unlocks, with reason map, every item that is still locked, is not unlocked by default,
        /// is not purchasable, and whose unlockLevel is at or below MapIndex. For example, with
        /// MapIndex 3, a locked non-purchasable cup with unlockLevel 2 is unlocked, while one with
        /// level 4 stays locked.
        /// </summary>
        public void CheckUnlockables()
        {
            var list = new List<PerudoUnlockable>();
            cups.cups.ForEach(c => list.Add(c));
            dices.dices.ForEach(d => list.Add(d));
            avatars.avatars.ForEach(a => list.Add(a));

            foreach (var unlockable in list)
            {
                if (unlockable.IsLocked == false)
                    continue;

                if (unlockable.IsUnlockedByDefault)
                    continue;

                // Purchasable items are never unlocked by map progress here. They only become
                // unlocked through an explicit Unlock call.
                if (unlockable.isPurchasable)
                    continue;

                if (unlockable.unlockLevel <= MapIndex)
                {
                    Unlock(unlockable, UnlockReason.map);
                }
            }
        }

        public bool HasUnlocked(PerudoUnlockable unlockable)
        {
            // Default items count as unlocked without any entry in the profile. Other items need a
            // stored UnlockedItem with a matching id.
            return unlockable.IsUnlockedByDefault || perudoProfile.unlockedItems.unlockedItems.Any(ui => ui.id == unlockable.id);
        }

        public bool WasRewarded(PerudoUnlockable unlockable)
        {
            // Default items have no stored entry, so they are reported as already rewarded.
            if (unlockable.IsUnlockedByDefault)
                return true;

            if (!unlockable.IsLocked)
                return perudoProfile.unlockedItems.unlockedItems.Find(ui => ui.id == unlockable.id).rewarded;

            return false;
        }

        /// <summary>
        /// Searches cups, then avatars, then dice, and returns the label of the first collection
        /// that holds the id. It returns an empty string when none does. The label goes into the
        /// ContentUnlock analytics event.
        /// </summary>
        public string UnlockType(PerudoUnlockable unlockable)
        {
            if (cups.cups.Find(c => c.id == unlockable.id) != null)
                return "Cup";

            if (avatars.avatars.Find(a => a.id == unlockable.id) != null)
                return "Avatar";

            if (dices.dices.Find(d => d.id == unlockable.id) != null)
                return "Dices";

            return string.Empty;
        }

        public void Unlock(PerudoUnlockable unlockable, UnlockReason unlockReason)
        {
            // The IsLocked check is what keeps this from adding a second entry for an item that is
            // already unlocked.
            if (unlockable.IsLocked == false)
                return;

            HasModifications = true;
            // New unlocks start unrewarded, so they show up in NotRewardedUnlocks until
            // SetRewarded is called.
            perudoProfile.unlockedItems.unlockedItems.Add(new PerudoProfile.UnlockedItem()
            {
                id = unlockable.id,
                rewarded = false
            });

            AnalyticsService service = Services.Instance.GetService<AnalyticsService>();
            // Each real unlock sends one ContentUnlock event, carrying the item's name, its
            // UnlockType label and the reason passed in.
            service.SendEvent(new ContentUnlock()
            {
                contentId = unlockable.name,
                contentType = UnlockType(unlockable),
                unlockReason = unlockReason
            });
        }

        /// <summary>
        /// Resolves each id against all cups, dice and avatars and unlocks the first match. Unknown
        /// ids are logged and skipped, and the loop continues with the next one.
        /// </summary>
        public void Unlock(List<string> guids, UnlockReason unlockReason)
        {
            List<PerudoUnlockable> list = new List<PerudoUnlockable>();
            cups.cups.ForEach(c => list.Add(c));
            dices.dices.ForEach(d => list.Add(d));
            avatars.avatars.ForEach(a => list.Add(a));

            foreach (var guid in guids)
            {
                var unlockable = list.Find(c => c.id == guid);
                if (unlockable != null)
                {
                    Unlock(unlockable, unlockReason);
                }
                else
                {
                    Kilogger.Info("ProfileService :: guid not found");
                }
            }
        }

        public void SetRewarded(PerudoUnlockable unlockable)
        {
            // Locked and default items have no stored entry to flag, so they are left untouched.
            if (unlockable.IsLocked || unlockable.IsUnlockedByDefault)
                return;

            HasModifications = true;
            perudoProfile.unlockedItems.unlockedItems.Find(ui => ui.id == unlockable.id).rewarded = true;
        }

        public int MapIndex
        {
            get
            {
                return perudoProfile.mapIndex;
            }
            set
            {
                // The order matters: the new index is stored before CheckUnlockables, which
                // compares unlock levels against it. The save and the event then include any items
                // unlocked by the new index.
                HasModifications = true;
                perudoProfile.mapIndex = value;
                CheckUnlockables();

                var profileService = Services.Instance.GetService<ProfileService>();
                // The save runs through ProfileService with a callback that only logs the outcome.
                // OnMapIndexChanged below fires right after the call is made.
                profileService.SaveProfile((success) =>
                {
                    Kilogger.Info("PROFILE :: PROFILE SAVED ON MAP INDEX CHANGED " + success);
                });

                if (OnMapIndexChanged != null)
                    OnMapIndexChanged();
            }
        }

        public int LastMapIndex
        {
            get
            {
                return perudoProfile.lastMapIndex;
            }
            // Saves like MapIndex, but it neither re-checks unlockables nor raises an event.
            set
            {
                HasModifications = true;
                perudoProfile.lastMapIndex = value;

                var profileService = Services.Instance.GetService<ProfileService>();
                profileService.SaveProfile((success) =>
                {
                    Kilogger.Info("PROFILE :: PROFILE SAVED ON LAST MAP INDEX CHANGED " + success);
                });
            }
        }

        public int LastLogRead
        {
            get
            {
                return perudoProfile.lastLogRead;
            }
            set
            {
                // This setter only marks the profile as modified and raises OnLastLogReadChanged.
                // It does not save.
                HasModifications = true;
                perudoProfile.lastLogRead = value;

                if (OnLastLogReadChanged != null)
                    OnLastLogReadChanged();
            }
        }

        /// <summary>
        /// -1 is the initial associatedUserId of a new PerudoProfile and stays so unless a REST
        /// user or loaded data sets it.
        /// </summary>
        public bool IsDefaultProfile { get { return perudoProfile.associatedUserId == -1; } }

        //ACHIEVEMENT
        public AchievementCompletionData GetAchievementsCompletionData(int id)
        {
            // Reads the record for an achievement id through the collection's indexer. Later
            // methods treat a null from it as "no record yet".
            return perudoProfile.achievementsCompletionDatas[id];
        }

        public bool IncrementAchievementCompletionData(int id, int objectiveCount)
        {
            var achievementCompletionData = perudoProfile.achievementsCompletionDatas[id];
            if (achievementCompletionData != null)
            {
                var compCount = achievementCompletionData.comp;

                // An already-completed counter returns true without changing anything or sending
                // another analytics event.
                if (compCount == objectiveCount)
                {
                    return true;
                }

                // Adds one step while below the objective and otherwise clamps down to it. For
                // example, with an objective of 3, comp 2 becomes 3; a stored comp of 5 is set
                // back to 3.
                achievementCompletionData.comp = objectiveCount > compCount ? compCount + 1 : objectiveCount;
                HasModifications = true;

                // Reaching the objective sends one AchievementUnlock event. Because of the early
                // return above, later calls at the same count do not send it again.
                if (achievementCompletionData.comp >= objectiveCount)
                {
                    AnalyticsService service = Services.Instance.GetService<AnalyticsService>();
                    service.SendEvent(new Analytics.AchievementUnlock() { achievementId = id });

                    return true;
                }
            }
            else
            {
                // The first call for an id creates the record at 0 and counts it like any other.
                perudoProfile.achievementsCompletionDatas.datas.Add(new AchievementCompletionData() { id = id, comp = 0, last = 0 });
                return IncrementAchievementCompletionData(id, objectiveCount);
            }

            return false;
        }


        public void UpdateLastSeendCompletion(int id)
        {
            if (perudoProfile.achievementsCompletionDatas[id] != null)
            {
                // Copies the current count into last, recording how far the player had seen this
                // achievement's progress.
                perudoProfile.achievementsCompletionDatas[id].last = perudoProfile.achievementsCompletionDatas[id].comp;
                HasModifications = true;
            }
        }

        public List<int> GetAchievementsToReport(Achievements achievements)
        {
            var AchievementsToReport = new List<int>();
            foreach (var data in perudoProfile.achievementsCompletionDatas.datas)
            {
                var id = data.id;
                var achievement = achievements[id];
                if (achievement == null)
                    continue;

                // Because comp is clamped to the objective, exact equality marks a completed
                // achievement. The reported flag keeps each id from being returned again once
                // SetAchievementReported has run.
                if (achievement.objectiveCount == data.comp && !data.reported)
                {
                    AchievementsToReport.Add(id);
                }
            }

            return AchievementsToReport;
        }

        public void SetAchievementReported(int id)
        {
            if (perudoProfile.achievementsCompletionDatas[id] != null)
            {
                perudoProfile.achievementsCompletionDatas[id].reported = true;
                HasModifications = true;
            }
        }
    }

    [Serializable]
    public class LastLoggedInUser
    {
        /// <summary>
        /// Starts at -1, the same value IsDefaultProfile treats as no associated user.
        /// </summary>
        public int userId = -1;
    }

    [Serializable]
    public class PerudoSettings
    {
        public LanguageService.Language language;

        /// <summary>
        /// Music and sound effects start enabled. The language is chosen in the constructor.
        /// </summary>
        public bool isMusicEnabled = true;
        public bool isSFXEnabled = true;

        public PerudoSettings()
        {
            // Maps the device language to one of the four supported languages and falls back to
            // English for every other system language.
            switch (Application.systemLanguage)
            {
                case SystemLanguage.French:
                    {
                        language = LanguageService.Language.French;
                    }
                    break;

                case SystemLanguage.Spanish:
                    {
                        language = LanguageService.Language.Spanish;
                    }
                    break;

                case SystemLanguage.Italian:
                    {
                        language = LanguageService.Language.Italian;
                    }
                    break;

                case SystemLanguage.German:
                    {
                        language = LanguageService.Language.German;
                    }
                    break;

                default:
                    {
                        language = LanguageService.Language.English;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Each field is paired with the string key under which CreateFromKeyValuePairs and
    /// ToKeyValuePairs store it, so renaming a key breaks reading previously saved data.
    /// </summary>
    [Serializable]
    public class PerudoProfile
    {
        //=====LOCAL PROFILE=====
        private const string PLAYER_GUID = "PLAYER_GUID";
        public AchievementCompletionDatas achievementsCompletionDatas = new AchievementCompletionDatas();
        /// <summary>
        /// Every new instance, including the one built during loading, gets a fresh GUID. Loaded
        /// data replaces it when the PLAYER_GUID key is present.
        /// </summary>
        public string playerUniqueId = Guid.NewGuid().ToString();

        private const string ASSOCIATED_USER_ID = "ASSOCIATED_USER_ID";
        public int associatedUserId = -1;

        private const string USER_NAME = "USER_NAME";
        public string userName = "Unknown Pirate";

        private const string AVATAR = "AVATAR";
        public PerudoAvatar avatar;

        private const string DICE = "DICE";
        public PerudoDiceType dice;

        private const string CUP = "CUP";
        /// <summary>
        /// Only Cup has a non-zero enum default. Avatar and dice start at their zero values.
        /// </summary>
        public PerudoCupType cup = PerudoCupType.Official;

        private const string MAP_INDEX = "MAP_INDEX";
        public int mapIndex = 0;

        private const string LAST_LOG_READ = "LAST_LOG_READ";
        public int lastLogRead = 0;

        private const string UNLOCKED_ITEMS = "UNLOCKED_ITEMS";
        [Serializable] 
        public class UnlockedItems
        {
            public List<UnlockedItem> unlockedItems = new List<UnlockedItem>();
        }
        public UnlockedItems unlockedItems = new UnlockedItems();

        [Serializable]
        public class UnlockedItem
        {
            public string id;
            public bool rewarded;
        }

        private const string LAST_MAP_INDEX = "LAST_MAP_INDEX";
        public int lastMapIndex = 0;

        private const string TUTORIAL_COMPLETION = "TUTORIAL_COMPLETION";
        public bool tutorialCompletion = false;

        private const string ACHIEVEMENTS = "ACHIEVEMENTS";

        public static PerudoProfile CreateFromKeyValuePairs(Dictionary<string, string> kvp)
        {
            // A null or empty dictionary yields null rather than a default profile.
            if (kvp == null || kvp.Count == 0)
                return null;

            // Starts from the field defaults, so any key missing from the dictionary keeps its
            // default value.
            PerudoProfile toReturn = new PerudoProfile();
            foreach (KeyValuePair<string, string> kv in kvp)
            {
                switch (kv.Key)
                {
                    case PLAYER_GUID:
                        {
                            toReturn.playerUniqueId = kv.Value;
                        }
                        break;

                    case ASSOCIATED_USER_ID:
                        {
                            // int.TryParse writes 0 when it fails, so an unparsable id becomes 0,
                            // not -1. The same applies to the map and log indices below.
                            int.TryParse(kv.Value, out toReturn.associatedUserId);
                        }
                        break;

                    case USER_NAME:
                        {
                            toReturn.userName = kv.Value;
                        }
                        break;

                    case AVATAR:
                        {
                            int avatarKey = 0;
                            int.TryParse(kv.Value, out avatarKey);
                            toReturn.avatar = (PerudoAvatar)avatarKey;
                        }
                        break;

                    case ACHIEVEMENTS:
                        {
                            toReturn.achievementsCompletionDatas = AchievementCompletionDatas.FromJson(kv.Value);
                        }
                        break;

                    case CUP:
                        {
                            int cupKey = 11;
                            // TryParse always overwrites cupKey and writes 0 on failure. The
                            // Official default therefore survives only when the CUP key is absent
                            // from the dictionary.
                            int.TryParse(kv.Value, out cupKey);
                            toReturn.cup = (PerudoCupType)cupKey;
                        }
                        break;

                    case DICE:
                        {
                            int diceKey = 0;
                            int.TryParse(kv.Value, out diceKey);
                            toReturn.dice = (PerudoDiceType)diceKey;
                        }
                        break;

                    case MAP_INDEX:
                        {
                            int.TryParse(kv.Value, out toReturn.mapIndex);
                        }
                        break;

                    case LAST_MAP_INDEX:
                        {
                            int.TryParse(kv.Value, out toReturn.lastMapIndex);
                        }
                        break;

                    case LAST_LOG_READ:
                        {
                            int.TryParse(kv.Value, out toReturn.lastLogRead);
                        }
                        break;

                    case UNLOCKED_ITEMS:
                        {
                            // Replaces the whole unlocked-items container with the one
                            // deserialized from the stored JSON.
                            toReturn.unlockedItems = JsonUtility.FromJson<UnlockedItems>(kv.Value);
                        }
                        break;

                    case TUTORIAL_COMPLETION:
                        {
                            bool.TryParse(kv.Value, out toReturn.tutorialCompletion);
                        }
                        break;

                    default:
                        {
                            // Unknown keys are logged and skipped instead of failing the load.
                            Kilogger.Warn("PERUDO PROFILE :: UNKNOWN KEY : " + kv.Key);
                        }
                        break;
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Writes every field, with enums as their integer values, achievements through their own
        /// ToJson and unlocked items through JsonUtility. The output is in the form
        /// CreateFromKeyValuePairs reads.
        /// </summary>
        public Dictionary<string, string> ToKeyValuePairs()
        {
            Dictionary<string, string> toReturn = new Dictionary<string, string>();
            toReturn.Add(ASSOCIATED_USER_ID, associatedUserId.ToString());
            toReturn.Add(PLAYER_GUID, playerUniqueId);
            toReturn.Add(USER_NAME, userName);
            toReturn.Add(AVATAR, ((int)avatar).ToString());
            toReturn.Add(ACHIEVEMENTS, achievementsCompletionDatas.ToJson());
            toReturn.Add(CUP, ((int)cup).ToString());
            toReturn.Add(DICE, ((int)dice).ToString());
            toReturn.Add(MAP_INDEX, mapIndex.ToString());
            toReturn.Add(LAST_MAP_INDEX, lastMapIndex.ToString());
            toReturn.Add(LAST_LOG_READ, lastLogRead.ToString());
            toReturn.Add(UNLOCKED_ITEMS, JsonUtility.ToJson(unlockedItems));
            // bool.ToString gives "True" or "False", which bool.TryParse accepts when the profile
            // is read back.
            toReturn.Add(TUTORIAL_COMPLETION, tutorialCompletion.ToString());

            return toReturn;
        }
        
        public static PerudoProfile Merge(PerudoProfile onlineProfile, PerudoProfile localProfile)
        {
            // The merged result is the online profile as given; no field from localProfile is
            // copied into it.
            return onlineProfile;
        }
    }
}
