/*
 * Copies a game card through the copy constructor that matches its runtime type. Null gives null,
 * and any type other than Champion or EventCard throws.
 */
using System;

namespace EpicServerCore
{
    public class CardCloneFactory
    {
        public static GameCard CloneCard(GameCard src)
        {
            if (src == null)
                return null;

            if (src is Champion)
                return new Champion((Champion)src);

            if (src is EventCard)
                return new EventCard((EventCard)src);

            throw new Exception("Invalid source");
        }
    }
}
