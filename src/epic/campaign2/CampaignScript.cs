/*
 * Wraps a MoonSharp Lua campaign script. Load registers the CLR types passed to Lua and publishes
 * this object as the global "campaign" and a deck factory as "EmptyDeck". It then runs the script,
 * which can pass its init and loop functions to SetInit and SetMainLoop.
 */
using System;
using System.Collections.Immutable;
using EpicCardsShared;
using MoonSharp.Interpreter;


namespace epic.campaign2 {
public class CampaignScript {
	Closure mInitClosure;
	Closure mLoopClosure;

	public CampaignScript() {
	}

	public Deck Deck { get; set; }

	public void SetInit(Closure c) {
		mInitClosure = c;
	}

	/// <summary>
	/// Throws if the script never called SetInit.
	/// </summary>
	public void Init() {
        mInitClosure.Call();
	}



	public void SetMainLoop(Closure c) {
		mLoopClosure = c;
	}

	public LoopReturn RunMainLoop() {
		var ls = new LoopScript();
		// Each run gets a new LoopScript, and the Lua return value is converted to LoopReturn.
		var o = mLoopClosure.Call(ls);
		return o.ToObject<LoopReturn>();
	}



	public static CampaignScript Load(string luaFile, ImmutableList<DbCard> db) {

		var c = new CampaignScript();
		UserData.RegisterType<CampaignScript>();
		UserData.RegisterType<DeckGenerator>();
		UserData.RegisterType<Deck>();
		UserData.RegisterType<DeckItem>();
		UserData.RegisterType<DbCard>();

		UserData.RegisterType<LoopScript>();
		UserData.RegisterType<LoopEncounter>();
		UserData.RegisterType<EncounterStart>();
		UserData.RegisterType<EncounterResultScript>();
		UserData.RegisterType<EncounterCardReward>();
		UserData.RegisterType<EncounterEmptyResult>();

		var Script = new Script();
		Script.Globals["campaign"] = c;
		// Each call creates a new DeckGenerator over the same card list.
		Script.Globals["EmptyDeck"] = new Func<DeckGenerator>(() =>{ return new DeckGenerator(db);});
        Script.DoString(luaFile);

		return c;
	}

}

}
