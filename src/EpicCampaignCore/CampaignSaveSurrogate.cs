/*
 * The class is both the surrogate selector and the surrogate. GetSurrogate claims AiSaveGame and
 * every ImmutableList type and passes all other types down the chained selector. GetObjectData and
 * SetObjectData branch on the same two cases, so the keys written in each case must match the keys
 * read back.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;
using EpicServerCore;

namespace EpicCampaignCore
{
    /// <summary>
    /// Lets the campaign's BinaryFormatter save and load the members that are not serializable
    /// themselves: an ImmutableList is written as the array of its items, and a point's saved
    /// battle (AiSaveGame) as its seed, decks and moves in the saved-game text form.
    /// </summary>
    public sealed class CampaignSaveSurrogate : ISurrogateSelector, ISerializationSurrogate
    {
        private ISurrogateSelector _next;

        public void ChainSelector(ISurrogateSelector selector) => _next = selector;

        public ISurrogateSelector GetNextSelector() => _next;

        public ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
        {
            selector = this;
            // Only the exact AiSaveGame type matches, so a subclass goes to the next selector.
            // ImmutableList matches for any item type.
            if (type == typeof(AiSaveGame) || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ImmutableList<>)))
            {
                return this;
            }
            // The selector is cleared before delegating, so a type no selector handles comes back
            // with a null selector along with the null surrogate.
            selector = null;
            return _next?.GetSurrogate(type, context, out selector);
        }

        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            if (obj is AiSaveGame game)
            {
                info.AddValue("seed", game.Seed);
                info.AddValue("p1deck", game.P1Deck);
                info.AddValue("p2deck", game.P2Deck);
                // Moves are joined with "|", and that same joined string is handed to SavedMoves
                // when loading.
                info.AddValue("moves", string.Join("|", game.GameMoves.Moves.Select(GameMove.Serialize)));
                return;
            }
            // Anything other than AiSaveGame reaching here is an ImmutableList<T>. Its items are
            // copied into a typed array, so an ImmutableList<int> of 3 items is stored as an
            // int[3].
            var itemType = obj.GetType().GetGenericArguments()[0];
            var items = ((IEnumerable)obj).Cast<object>().ToArray();
            var array = Array.CreateInstance(itemType, items.Length);
            Array.Copy(items, array, items.Length);
            info.AddValue("items", array);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            // obj is the formatter's empty instance, and its type picks the branch. Both branches
            // return a new object, which the formatter uses in place of obj.
            if (obj is AiSaveGame)
            {
                var game = new AiSaveGame { Seed = info.GetInt32("seed"), P1Deck = info.GetString("p1deck"), P2Deck = info.GetString("p2deck") };
                game.SetGameMoves(new SavedMoves(info.GetString("moves")));
                return game;
            }
            var itemType = obj.GetType().GetGenericArguments()[0];
            var items = (Array)info.GetValue("items", itemType.MakeArrayType());
            // CreateRange is found as the one-parameter overload and closed over the item type by
            // reflection, because that type is only known at run time.
            var create = typeof(ImmutableList).GetMethods().First(m => m.Name == "CreateRange" && m.GetParameters().Length == 1).MakeGenericMethod(itemType);
            return create.Invoke(null, new object[] { items });
        }
    }
}
