/*
 * Plain data holder for one player's setup before a game starts: display name, avatar, playmat,
 * starting health, deck options and whether the AI drives that seat.
 */
namespace Infrastructure
{
    public class AiGamePlayer
    {
        public string Name;
        public string Avatar;
        public string Playmat;
        public int Health;
        public DeckOptions Deck;
        public bool IsAi;

        public AiGamePlayer(string name, string avatar, string playmat, int health, DeckOptions deck, bool isAi = false)
        {
            this.Name = name;
            this.Avatar = avatar;
            this.Playmat = playmat;
            this.Health = health;
            this.Deck = deck;
            this.IsAi = isAi;
        }
    }
}
