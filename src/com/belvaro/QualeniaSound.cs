using UnityEngine;

namespace com.belvaro
{
    /// <summary>
    /// A sound effect placed in a scene, played at the object's position.
    /// </summary>
    public class QualeniaSound : MonoBehaviour
    {
        public AudioClip clip;

        public void Play()
        {
            AudioSource.PlayClipAtPoint(clip, transform.position);
        }
    }
}
