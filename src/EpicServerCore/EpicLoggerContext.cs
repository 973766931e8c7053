/*
 * Holds a player id that is fixed at construction.
 */
namespace EpicServerCore
{
    public class EpicLoggerContext
    {
        public EpicLoggerContext(int playerId)
        {
            PlayerId = playerId;
        }

        public int PlayerId { get; private set; }
    }
}
