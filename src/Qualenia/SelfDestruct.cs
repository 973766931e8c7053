using UnityEngine;

namespace Qualenia
{
    /// <summary>
    /// Destroys its object selfdestruct_in seconds after it starts.
    /// </summary>
    public class SelfDestruct : MonoBehaviour
    {
        public float selfdestruct_in;

        private void Start()
        {
            Destroy(gameObject, selfdestruct_in);
        }
    }
}
