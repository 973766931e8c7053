/*
 * Names three purchasable items: CoreSet, Tyrants and Uprising.
 */
using System.Reflection;

[Obfuscation(ApplyToMembers=false, Exclude=true)]
public enum PurchaseEnum
{
	CoreSet,
	Tyrants,
	Uprising
}
