/*
 * Plain data for one power: id, cost kinds, description, effect and string id, with no behaviour
 * of its own.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace EpicServerCore
{
    [Serializable]
    [ObfuscationAttribute(Exclude = false, ApplyToMembers = true)]
    public class PowerData
	{
		public int Id { get; set; }
		public List<PowerCostEnum> Costs { get; set; }
		public string Description { get; set; }
		public EffectInfo Effect { get; set; }
        public string StringId { get; set; }
	}
}
