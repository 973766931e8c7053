/*
 * Defines a serializable track entry (id, clip, volume defaulting to 1) and a component that
 * passes its playlist to the scene's MusicMan on Start when ActivateListOnStart is set; with no
 * MusicMan it does nothing.
 */
using System;
using UnityEngine;
using com.belvaro;

namespace com.belvaro
{
    [Serializable]
    public class MusicInfo
    {
        public string id;
        public AudioClip clip;
        public float volume = 1f;
    }
}

public class MusicList : MonoBehaviour
{
    public MusicInfo[] PlayList;
    public bool ActivateListOnStart = true;

    void Start()
    {
        if (ActivateListOnStart)
        {
            ActivateList();
        }    
    }

    public void ActivateList()
    {
        var musicMan = GameObject.FindObjectOfType<MusicMan>();
        if (musicMan != null)
        {
            musicMan.SetPlaylist(PlayList);
        }
    }
}
