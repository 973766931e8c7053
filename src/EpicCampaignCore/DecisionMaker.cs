/*
 * Picks one integer key from a dictionary at random, weighted by its float value, through
 * Randomnizer.PickOne.
 */
using System.Collections.Generic;
using System.Collections.Immutable;


namespace EpicCampaignCore
{
    public class DecisionMaker
    {
        public DecisionMaker() {
        }

        public int Decide(ImmutableDictionary<int, float> valuesPercents) {

            Randomnizer.Item<int>[] items = new Randomnizer.Item<int>[valuesPercents.Count];

            int i = 0;
            foreach (KeyValuePair<int, float> kv in valuesPercents) {
                items[i] = new Randomnizer.Item<int>();

                items[i] = items[i].SetCurrentValue(kv.Key);
                items[i] = items[i].SetWeight(kv.Value);

                ++i;
            }

            // Weights are relative because PickOne scales its draw by their sum; an empty
            // dictionary returns 0.
            int val = Randomnizer.PickOne(items);
            return val;
        }
    }
}
