using UnityEngine;

namespace com.belvaro
{
    public static class TransformAnim
    {
        /// <summary>
        /// Where the object is going: the destination its mover holds, else where it is now.
        /// </summary>
        public static TransformStruct GetDestination(GameObject o)
        {
            var mover = o.GetComponent<ITransformDestination>();
            if (mover != null && mover.Destination != null)
            {
                return mover.Destination;
            }
            return new TransformStruct(o.transform);
        }
    }
}
