/*
 * Extends a targeted effect with a list of card locations in which targets may be affected. It
 * defaults to in play only. Subclasses such as GrantEffect check this list and skip targets found
 * elsewhere.
 */
using System;
using System.Linq;
using Qualenia.Xml;
using EpicServerCore;

[Serializable]
public class LocationRestrictedTargetedEffect : TargetedEffect
{
    public LocationRestrictedTargetedEffect()
    {
    }

    public LocationRestrictedTargetedEffect(LocationRestrictedTargetedEffect src) : base(src)
    {
        // Builds a new array, so a copy and its source do not share one array.
        AllowedLocations = src.AllowedLocations.Select(l => l).ToArray();
    }

    [FromXml(PropertyName = "AllowedLocations")]
    public CardLocation[] AllowedLocations = new[] {CardLocation.InPlay};

    public override Effect Clone()
    {
        return new LocationRestrictedTargetedEffect(this);
    }
}
