/*
 * Carries the client-side data for assigning damage: lists of damage sources, targets and
 * assignments, plus the Auto and EventEffect flags. The copy constructor copies the base
 * EffectInfo fields and then each list element.
 */
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    /// <summary>
    /// Client version of information
    /// necessary to assign damage to opponent.
    /// </summary>
    [System.Serializable]
    public class AssignDamageEffectInfo : EffectInfo
    {
        public AssignDamageEffectInfo(AssignDamageEffectInfo source): base(source)
        {
            Auto = source.Auto;
            EventEffect = source.EventEffect;
            // Each element is rebuilt through its own copy constructor, so the copy holds new
            // lists rather than the source's.
            Sources = source.Sources.Select(s => new DamageSource(s)).ToList();
            Targets = source.Targets.Select(s => new DamageTarget(s)).ToList();
            Assignments = source.Assignments.Select(s => new DamageAssignment(s)).ToList();
        }
        public AssignDamageEffectInfo() { }
        public List<DamageSource> Sources { get; set; }
        public List<DamageTarget> Targets { get; set; }
        public List<DamageAssignment> Assignments { get; set; }
        public bool Auto { get; set; }
        public bool EventEffect { get; set; }
    }
}
