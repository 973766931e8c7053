/*
 * Holds a move order number and an optional ETag, both fixed at construction.
 */
using Newtonsoft.Json.Linq;

namespace qualenia.rtnet2 {
	public class RTNetState {

        public RTNetState(int order, string tag = null) {
            MoveOrder = order;
            ETag = tag;
        }

		public int MoveOrder { get; private set; }

		public string ETag { get; private set; }
	}
}
