/*
 * Looks up card sprites by name from two arrays filled in the inspector. The alignment string gets
 * "_icon" or "_frame_background" appended, is lowercased, and is matched exactly against each
 * sprite's name in a linear scan. A miss logs a warning and returns null.
 */
using System;
using com.belvaro;
using UnityEngine;
using UnityEngine.UI;

namespace DeckBuilder {
    public class CardIconsLinker : MonoBehaviour {
        public Sprite[] aligmentIcons;
        public Sprite[] colorBackgrounds;

        public Sprite GetAligmentIconSprite(string aligment) {
            // For example "Good" becomes "good_icon". The comparison is case-sensitive, so only
            // sprites named in lowercase can match.
            var spriteName = (aligment + "_icon").ToLower();

            for (var i = 0; i < aligmentIcons.Length; i++) {
                if (aligmentIcons[i].name == spriteName) {
                    return aligmentIcons[i];
                }
            }

            QualeniaLogger.LogWarning("[GetAligmentIconSprite] Cannot find sprite by name '" + spriteName + "'");
            return null;
        }

        public Sprite GetColorBackgroundSprite(string aligment) {
            var spriteName = (aligment + "_frame_background").ToLower();

            for (var i = 0; i < colorBackgrounds.Length; i++) {
                if (colorBackgrounds[i].name == spriteName) {
                    return colorBackgrounds[i];
                }
            }

            QualeniaLogger.LogWarning("[GetColorBackgroundSprite] Cannot find sprite by name '" + spriteName + "'");
            return null;
        }
    }
}
