/*
 * A plain settable record of one user's profile: id and name, chosen avatar and playmat, a level
 * and a streak for each of the draft, constructed and random modes, and a gem count.
 */
namespace epicgameserver.epiccardsshared.Profile
{
    public class UserProfile
    {
        public UserProfile()
        {
        }

        public int UserId { get; set; }
        public string UserName { get; set; }
        public string UserAvatar { get; set; }
        public string UserPlaymat { get; set; }
        public int DraftLevel { get; set; }
        public int DraftStreak { get; set; }
        public int ConstructedLevel { get; set; }
        public int ConstructedStreak { get; set; }
        public int RandomLevel { get; set; }
        public int RandomStreak { get; set; }
        public int GemsCount { get; set; }
    }
}
