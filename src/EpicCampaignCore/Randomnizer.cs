using com.belvaro;

namespace EpicCampaignCore {
	/// <summary>
	/// Randomnizer is a static final class for getting random things from the available things.
	/// All things should have a weight.
	/// Is a wrapper for the main + framework common qualeniaRandom
	/// </summary>
	public class Randomnizer {

		static private QualeniaRandom randHolder;

		/// <summary>
		/// Created on first use, then shared by every PickOne call.
		/// </summary>
		static QualeniaRandom Random {
			get {
				if (randHolder == null) randHolder = new QualeniaRandom();

				return randHolder;
			}
		}

        public class Item<T> {

            public Item() {

            }

            public Item(Item<T> state) {
                InputValue = state.InputValue;
                InputValueWeight = state.InputValueWeight;
            }

            public T InputValue { get; private set; }
            public float InputValueWeight { get; private set; }

            /// <summary>
            /// Plain sum of weights. Negative weights lower the total and shift every range after
            /// them.
            /// </summary>
            public static float GetTotalWeight<T>(Item<T>[] items) {
                float totalWeight = 0;
                foreach (Item<T> item in items) {
                    totalWeight += item.InputValueWeight;
                }
                return totalWeight;
            }

            public Item<T> SetCurrentValue(T val) {
                return new Item<T>(this) { InputValue = val };
            }

            public Item<T> SetWeight(float weight) {
                return new Item<T>(this) { InputValueWeight = weight };
            }
        }

		/// <summary>
        /// <para>Randomly selects an item from a list of items, depending on their weight.</para>
		/// <para>Duplicate values in input are OK and will be store as their weights in total.</para>
		/// </summary>
		/// <returns>The value of randomly selected item.</returns>
        public static T PickOne<T>(Item<T>[] items) {

            // Null or empty input returns default(T) without touching the random source.
            if (items == null || items.Length == 0) return default(T);

            // Calculate total weight
            float rand = Random.Rangef() * Item<T>.GetTotalWeight<T>(items);

            float totalWeight = 0;
            for (int i = 0 ; i < items.Length ; ++i) {
                float itemWeight = items[i].InputValueWeight + totalWeight;

                // If random number hits our weight, we've selected the value.
                if (rand <= itemWeight) {
                    return items[i].InputValue;
                }

                totalWeight = itemWeight;
            }

            // If anything above failed still has items in the list, we return the last item.
            return items[items.Length - 1].InputValue;
        }
	}
}
