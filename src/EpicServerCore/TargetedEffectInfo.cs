/*
 * Client-side data for a targeted effect: the base effect fields plus the candidate targets, the
 * target count limits, the cancel flag and the AI targeting mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    /// <summary>
    /// Targeted Effect stripped down of server account logic
    /// </summary>
    [Serializable]
    public class TargetedEffectInfo : EffectInfo
    {
        public TargetedEffectInfo() { }
        public TargetedEffectInfo(TargetedEffectInfo source): base(source)
        {
            CanCancel = source.CanCancel;
            // Targets are copied element by element, so the copy owns a new list.
            Targets = source.Targets.Select(t => new EffectTarget(t)).ToList();
            MaxTargets = source.MaxTargets;
            MinTargets = source.MinTargets;
            AiTargetMode = source.AiTargetMode;
        }
        public bool CanCancel { get; set; }
        public List<EffectTarget> Targets { get; set; }
        public int MaxTargets { get; set; }
        public int MinTargets { get; set; }
        public AiTargetMode AiTargetMode { get; set; }
    }
}
