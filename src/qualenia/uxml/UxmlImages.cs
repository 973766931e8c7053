/*
 * Caches UXML images on disk under persistentDataPath/uxml_images, one file per image URL, and
 * finds the http and https image links in a UXML tree. Each file name comes from the URL with
 * letters lower-cased and every character other than a letter, digit or dot turned into '_'.
 */
namespace qualenia.uxml {
	
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using UnityEngine;

public static class UxmlImages {
	static string Slugify(String image) {
		return new String(
            (from ch in image
            select Char.IsLetterOrDigit(ch) || (ch == '.') ? Char.ToLowerInvariant(ch) : '_')
            .ToArray()
        );
	}
	
	static String GetImagePath(String image) {
        var dir = Path.Combine(Application.persistentDataPath, "uxml_images");
        // CreateDirectory does nothing when the folder exists, so every path lookup can call it.
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, Slugify(image));
    }
	
	public static Boolean IsImageCached(this UxmlContext ctx, String image) {
        return File.Exists(GetImagePath(image));
    }

    public static void CacheImage(this UxmlContext ctx, String image, Byte[] imageBytes) {
        File.WriteAllBytes(GetImagePath(image), imageBytes);
    }
    
    public static Byte[] LoadCachedImage(this UxmlContext ctx, String image) {
        var cachedImagePath = GetImagePath(image);
        // Returns null when no file exists for the image.
        return File.Exists(cachedImagePath) ? File.ReadAllBytes(cachedImagePath) : null;
    }

    public static IEnumerable<String> ParseImageLinks
        (this UxmlContext ctx, XmlElement el) {
        
        var image = Uxml.GetAttr (el, "image", null);
        if (!String.IsNullOrEmpty(image) && (image.StartsWith("http://") || image.StartsWith("https://")))
            yield return image;

        foreach (var link in 
            el.ChildNodes.OfType<XmlElement>()
            .SelectMany(e => ctx.ParseImageLinks(e))
            )
            yield return link;
    }
}
}
