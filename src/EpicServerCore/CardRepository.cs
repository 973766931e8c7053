/*
 * Turns card XML from the loader into GameCard objects tied to a GameState. LoadCard reads the
 * card's root element and reserves ids from the state. It then builds properties, abilities,
 * powers, effects, conditions and evaluations through helpers that call each other recursively.
 * Shared definitions come from a separate refs document. Target selectors, priority modifiers and
 * ally evaluations are parsed from it lazily on first use and kept in per-instance dictionaries.
 * Selectors can be written as XML elements or as a compact dotted string handled by the static
 * Parse*TargetSelector methods. Every GameState call that changes state returns a state that is
 * reassigned, so callers must keep the returned state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Qualenia.Xml;

namespace EpicServerCore {
	public class CardRepository {
		/// <summary>
		/// Keyed by trigger time; a key holding an empty list means the refs document was already
		/// scanned and had no Eval for that time.
		/// </summary>
		Dictionary<TriggerTime, List<CardEval>> mAllyEvals = new Dictionary<TriggerTime, List<CardEval>>();
		
		/// <summary>
		/// Null until the first GetTargetSelector call; holds the parsed ref selectors keyed by
		/// their id attribute.
		/// </summary>
		Dictionary<string, TargetSelector> mTargetSelectorRefs;
		/// <summary>
		/// Null until the first GetMod(string) call; holds the parsed Mod refs keyed by their id
		/// attribute.
		/// </summary>
		Dictionary<string, PriorityModifier> mPriorityModifiers;
		/// <summary>
		/// Supplies both per-card XML (LoadCard) and the shared refs XML (LoadRefs).
		/// </summary>
		IXmlLoader xmlLoader;
		
		public CardRepository(IXmlLoader xmlLoader){
			this.xmlLoader = xmlLoader;
		}
		
		/// <summary>
		/// Each trigger time's list is built on first request by scanning every Eval in the refs
		/// document, but only evals whose AllyTrigger equals the requested time are kept.
		/// </summary>
		private List<CardEval> GetAllyEvals(TriggerTime time) {
			if (!mAllyEvals.ContainsKey(time)) {
				mAllyEvals[time] = new List<CardEval>();
				string xml = xmlLoader.LoadRefs();
				XmlDocument doc = new XmlDocument();
				// With a null resolver, external DTDs and entities in the loaded XML are not
				// fetched.
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				
				// Every Eval is fully parsed, including its modifiers through GetMod, even when
				// its AllyTrigger does not match and it is discarded.
				foreach (XmlElement el in doc.DocumentElement.GetElements() ) {
					if (el.Name == "Eval") {
						CardEval eval = new CardEval();
						eval.SetAttributesFromXml(el);
						foreach (XmlElement me in el.ChildNodes.OfType<XmlElement>()) {
							eval.Modifiers.Add( GetMod(me) );
						}
						// The stored CardEval instances are handed out again on later calls, so
						// every card that receives them shares the same objects.
						if (eval.AllyTrigger == time) mAllyEvals[ time ].Add( eval );
					}
				}
			}
			return mAllyEvals[time];
		}
		
		/// <summary>
		/// Builds the ref cache on first call. A ref selector that itself carries a ref attribute
		/// re-enters this method while the dictionary is already non-null, so the id it points to
		/// must appear earlier in the refs document or the lookup throws.
		/// </summary>
		private TargetSelector GetTargetSelector(string refid) {
			if (mTargetSelectorRefs == null) {
				mTargetSelectorRefs = new Dictionary<string, TargetSelector>();
				string xml = xmlLoader.LoadRefs();

				XmlDocument refDoc = new XmlDocument();
				refDoc.XmlResolver = null;
				refDoc.LoadXml(xml);
				
				foreach (XmlElement el in refDoc.DocumentElement.GetElements()) {
					if (el.Name == "TargetSelector") {
						// Dictionary.Add throws on a duplicate id. Ref selectors are parsed with
						// ExcludeUntargetable defaulting to false.
						mTargetSelectorRefs.Add(el.GetRequiredAttribute("id"), ParseTargetSelector(el, false));
					}
				}
			}

			// An unknown id throws an ArgumentException that names the id.
			if (!mTargetSelectorRefs.ContainsKey(refid)) {
				throw new System.ArgumentException("Unable to find ref " + refid);
			}

			// Callers get a new TargetSelector built from the cached one, not the cached instance
			// itself.
			return new TargetSelector(mTargetSelectorRefs[refid]);
		}

		/// <summary>
		/// Builds a throwaway GameState with a new random source and a config from the same loader.
		/// The card is loaded for owner 0 into the Deck, and its data is read against that state.
		/// </summary>
		public CardData LoadCardData(string cardName){
			GameState tempState = new GameState( 
				new com.belvaro.QualeniaRandom(),  
				new GameConfig( xmlLoader ));
			GameCard card;
			tempState = this.LoadCard(cardName, 0, CardLocation.Deck, tempState, out card);	
			// LoadCard only reserves ids and properties; the card must be added to the state
			// before CardData is asked for.
			tempState = tempState.AddCard(card, false);
			return card.CardData(tempState);
		}
		
		
		/// <summary>
		/// Returns the updated state and hands the card back through the out parameter. If there is
		/// no root element, or the root name maps to no GameCard type, card is null and the state
		/// is returned unchanged. Any exception is rethrown with the card name in the message and
		/// the original as inner exception.
		/// </summary>
		public GameState LoadCard(string cardName, int ownerId, CardLocation location, GameState state, out GameCard card) {
			try {
			    string xml = xmlLoader.LoadCard(cardName);
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;

				doc.LoadXml(xml);
				
				if (doc.DocumentElement == null) {
					card = null;
					return state;
				}
				
				XmlElement firstEl = doc.DocumentElement;
				string type = firstEl.Name;

				
				// The root element's name picks the concrete card class.
				GameCard theCard = GameCard.GetInstance(type);
				
				if (theCard == null) {
					card = null;
					return state;
				}
				
				theCard.SetAttributesFromXml(firstEl);
				
				// we do this here so that the card id can be used in ending conditions and other stuff
				state = state.NextCardId(out theCard.Id);

				// The Properties element is required. Each child adds a permanent property for the
				// card's new id to the state.
				foreach( XmlElement propertyEl in firstEl.GetRequiredElement("Properties").GetElements() ){
                    string prop = propertyEl.GetAttribute("Name");
                    CardProperty propObj = CardProperties.Get(theCard.Id, prop, false, BuffTiming.Permanent, null);
					state = state.WithCardProperties( p => p.Add(propObj) );
				}
				

				// add card specific parts
				if (theCard is EventCard) {
					// MainEffect is optional; its single child element is the effect.
					XmlElement eventEl = firstEl.GetChildElement("MainEffect");
					if(eventEl != null){
						(theCard as EventCard).MainEffect = GetEffect(eventEl.OnlyChildElement());
					}
					
					if(firstEl.HasElement("Abilities")){
						foreach (XmlElement abilityEl in firstEl.GetRequiredElement("Abilities").ChildNodes.OfType<XmlElement>() ) {
							Ability ability = GetAbility(abilityEl);
							// AddAbility returns the card to keep, so the result replaces theCard.
							theCard = (theCard as EventCard).AddAbility(ability);
						}
					}
				}
				
				// Card-specific evals are added first, then the shared ally evals. Ally evals are
				// added only when the card has an Evaluations element.
				if (firstEl.HasElement("Evaluations")) {
					// add evals
					foreach (XmlElement evalEl in firstEl.GetRequiredElement("Evaluations").ChildNodes.OfType<XmlElement>() ) {
						CardEval eval = new CardEval();
						eval.SetAttributesFromXml(evalEl);
						foreach (XmlElement me in evalEl.ChildNodes.OfType<XmlElement>()) {
							eval.Modifiers.Add( GetMod(me) );
						}
						theCard = theCard.AddEval(eval);
					}
					
					// Asks the card which ally trigger times apply in the current state, then
					// pulls the matching evals from the refs cache.
					foreach (TriggerTime time in theCard.GetAllyTriggers(state)) {
						foreach (CardEval eval in GetAllyEvals(time)) {
							theCard = theCard.AddEval(eval);
						}
					}
				}
				
				
				if (theCard is Champion) {
					if (firstEl.HasElement("Abilities")) {
						foreach (XmlElement abilityEl in firstEl.GetRequiredElement("Abilities").ChildNodes.OfType<XmlElement>() ) {
							Ability ability = GetAbility(abilityEl);
							theCard = (theCard as Champion).AddAbility(ability);
						}
					}
				}
				
				
				// Owner and controller both start as ownerId.
				theCard = theCard.SetOwner(ownerId)
				.SetController(ownerId)
				.SetLocation( location);
				
				// Each power records the owning card's id and gets its own id from the same
				// NextCardId sequence as cards.
				foreach (Power power in theCard.Powers) {
					power.Card = theCard.Id;
					state = state.NextCardId(out power.Id);
				}
				
				card = theCard;

				return state;
			}
			catch (Exception ex) {
				throw new Exception("Error loading " + cardName + ": " + ex.Message, ex);
			}
		}
		
		/// <summary>
		/// Same lazy pattern as GetTargetSelector. A Mod ref that itself uses ref re-enters here,
		/// so the id it points to must be defined earlier in the refs document.
		/// </summary>
		private PriorityModifier GetMod(string refid) {
			if (mPriorityModifiers == null) {
				mPriorityModifiers = new Dictionary<string, PriorityModifier>();
				string xml = xmlLoader.LoadRefs();

				XmlDocument refDoc = new XmlDocument();
				refDoc.XmlResolver = null;
				refDoc.LoadXml(xml);
				
				foreach (XmlElement el in refDoc.DocumentElement.GetElements()) {
					if (el.Name == "Mod") {
						// Dictionary.Add throws on a duplicate Mod id.
						mPriorityModifiers.Add(el.GetRequiredAttribute("id"), GetMod(el));
					}
				}
			}
			
			if (!mPriorityModifiers.ContainsKey(refid)) {
				throw new System.ArgumentException("Unable to find mod ref " + refid);
			}

			return new PriorityModifier(mPriorityModifiers[refid]);
		}

		/// <summary>
		/// A ref modifier starts from a fresh instance of the referenced Mod. The element's
		/// attributes are laid over it, and its child conditions are appended to the inherited
		/// ones. An inline modifier uses its child elements as conditions; with no children, its
		/// inner text becomes Script instead.
		/// </summary>
		private PriorityModifier GetMod(XmlElement mod) {
			if (mod.HasAttribute("ref")) {
				PriorityModifier theMod = GetMod( mod.GetRequiredAttribute("ref") );
				theMod.SetAttributesFromXml(mod);
				
				List<XmlElement> elems = mod.GetElements().ToList();
				if (elems.Any()) {
					theMod.Conditions.AddRange( elems.Select(cond => GetCondition(cond)) );
				}
				return new PriorityModifier( theMod );
			}
			
			PriorityModifier newMod = new PriorityModifier();
			newMod.SetAttributesFromXml(mod);
			
			IEnumerable<XmlElement> condEls = mod.GetElements();
			if (condEls.Any()) {
				newMod.Conditions = mod.GetElements().Select( cond => GetCondition(cond)).ToList();
			}
			else {
				newMod.Script = mod.InnerText;
			}
			return newMod;
		}
		
		/// <summary>
		/// Order of precedence: ref attribute, then the SelectCards string, then the SelectPlayers
		/// string, then Cards and Players child elements.
		/// </summary>
		public TargetSelector ParseTargetSelector(XmlElement e, bool defExcludeUntargetable = false){
			if(e.HasAttribute("ref")){				
				TargetSelector baseSelector = GetTargetSelector( e.GetRequiredAttribute("ref"));
				// The default is set first, then the element's attributes are applied on top.
				baseSelector = baseSelector.SetExcludeUntargetable( defExcludeUntargetable );
				baseSelector.SetAttributesFromXml(e);
				return new TargetSelector( baseSelector );
			}

			TargetSelector selector = new TargetSelector();
			selector = selector.SetExcludeUntargetable( defExcludeUntargetable );
			selector.SetAttributesFromXml(e);
		
			if(!string.IsNullOrEmpty(selector.SelectCards)){
				// Only ExcludeUntargetable carries over from the element's attributes into the
				// selector built from the string.
				return new TargetSelector( ParseCardsTargetSelector( selector.SelectCards,  selector.ExcludeUntargetable ) );
			}
		
			if(!string.IsNullOrEmpty(selector.SelectPlayers)){
				return new TargetSelector( ParsePlayerTargetSelector( selector.SelectPlayers,  selector.ExcludeUntargetable ) );
			}
			else {
				
				// Each Cards child becomes one location entry with its own filters.
				if(e.HasElement("Cards")) {
					selector = selector.SetLocations( 
					                                 e.GetElements("Cards").Select( (ce) => 
					                                               ParseTargetSelectorLoc(ce) 
					                                               ).ToArray() );
				}
				
				if(e.HasElement("Players")) {
					selector = selector.SetPlayers( 
					                               e.GetElements("Players").Select( (p) => 
					                                                ParseTargetSelectorPlayer(p) 
					                                                ).ToArray() );
				}
			}
			
			return selector;
		}
		
		/// <summary>
		/// Parses "Players[.Filters]". Players is a '+'-joined list of TargetSelectorPlayerEnum
		/// names, each passed to Enum.Parse, which throws on an unknown name. Filters is a
		/// '+'-joined list of Name(args). Segments after the second are not read.
		/// </summary>
		public static TargetSelector ParsePlayerTargetSelector(string selectorString, bool defExcludeUntargetable){
			TargetSelector selector = new TargetSelector();
			selector = selector.SetExcludeUntargetable( defExcludeUntargetable );
			
			String[] mainParts = selectorString.Split('.');

			string[] playerKeys = mainParts[0].Split('+');
			TargetSelectorPlayerEnum[] players = playerKeys.Select( p => Enum.Parse( typeof(TargetSelectorPlayerEnum), p) ).Cast<TargetSelectorPlayerEnum>().ToArray();

			List<TargetPlayerFilter> filters = new List<TargetPlayerFilter>();
			if (mainParts.Length > 1) {
				string[] filtersStr = mainParts[1].Split('+');
				foreach (string filter in filtersStr) {
					// Splitting "Health(lt:5)" on both parentheses gives "Health", "lt:5" and an
					// empty tail, so index 1 holds the arguments.
					string[] filterParts = filter.Split('(', ')');
					filters.Add( GetPlayerFilter(filterParts[0], filterParts.Length > 1 ? filterParts[1] : string.Empty) );
				}
			}
		
			// All listed players go into one TargetSelectorPlayer entry.
			var target = new TargetSelectorPlayer() { Player = players, PlayerFilters = filters.ToArray() };
			selector = selector.SetPlayers(new TargetSelectorPlayer[]{ target });
			
			return selector;
		}
		
		/// <summary>
		/// Parses "Players.Locations[.segment...]". The Locations segment is required, because
		/// index 1 is read unguarded. Each later segment is OrderBy(field[:desc]), Take(n), or a
		/// '+'-joined filter list.
		/// </summary>
		public static TargetSelector ParseCardsTargetSelector(string selectorString, bool defExcludeUntargetable = false){
			TargetSelector selector = new TargetSelector();
			selector = selector.SetExcludeUntargetable( defExcludeUntargetable );
			String[] mainParts = selectorString.Split('.');
			
			string[] playerKeys = mainParts[0].Split('+');
			
			// Players is left empty on the selector; the player restriction sits on the location
			// entry instead.
			selector = selector.SetPlayers(new TargetSelectorPlayer[]{});
			
			string[] locKeys = mainParts[1].Split('+');
			
			TargetSelectorLoc tse = new TargetSelectorLoc();
			tse.Loc = locKeys.Select( l => Enum.Parse( typeof(CardLocation), l) ).Cast<CardLocation>().ToArray();
			
			TargetSelectorPlayerEnum[] players = playerKeys.Select( p => Enum.Parse( typeof(TargetSelectorPlayerEnum), p) ).Cast<TargetSelectorPlayerEnum>().ToArray();
			
			tse = tse.SetPlayers( players );
			
			for (int i = 2; i < mainParts.Length; ++i) {
				// The prefix test ignores case. A filter segment whose name begins with "orderby"
				// or "take" is treated as ordering or take.
				if (mainParts[i].ToLowerInvariant().StartsWith("orderby")) {
					string[] args = mainParts[i].Split('(', ')');
					selector = GetOrder(selector, args[1]);
				}
				else if (mainParts[i].ToLowerInvariant().StartsWith("take")) {
					string[] args = mainParts[i].Split('(', ')');
					// For example, "Take(2)" splits to "Take", "2" and an empty tail, so Take
					// becomes 2.
					selector.Take = int.Parse(args[1]);
				}
				else {
					string[] filtersStr = mainParts[i].Split('+');
					List<TargetCardFilter> filters = new List<TargetCardFilter>();
					foreach (string filter in filtersStr) {
						string[] filterParts = filter.Split('(', ')');
						filters.Add( GetFilter(filterParts[0], filterParts.Length > 1 ? filterParts[1] : string.Empty) );
					}

					// Each filter segment passes only its own filters to SetCardFilters.
					tse = tse.SetCardFilters( filters.ToArray() );
				}
			}
			
			selector = selector.SetLocations( new TargetSelectorLoc[]{ tse } );
			
			return selector;
		}
		
		
		/// <summary>
		/// "Health:desc" sets OrderBy to "Health" and Desc to true. Any other second part gives
		/// false, and with no second part Desc keeps its current value.
		/// </summary>
		private static TargetSelector GetOrder( TargetSelector sel, string initValue ) {
			string[] args = initValue.Split(':');
			sel.OrderBy = args[0];
			if (args.Length > 1) {
				sel.Desc = args[1].ToLowerInvariant() == "desc";
			}
			return sel;
		}
		
		/// <summary>
		/// The filter class comes from classType. For Health, "gt:3" sets Gt to 3, and an
		/// unrecognised operator leaves every bound unset. For Is and NotIs, the property is the
		/// text after the first colon. Other class types are returned as created.
		/// </summary>
		private static TargetPlayerFilter GetPlayerFilter(string classType, string initValue) {
			string[] args = initValue.Split(':');
			TargetPlayerFilter filter = TargetPlayerFilter.GetInstance(classType);
			switch (classType) {
				case "Health":
					HealthPlayerFilter health = filter as HealthPlayerFilter;
					switch (args[0].ToLowerInvariant()) {
						case "eq":
							health.Eq = int.Parse(args[1]);
							break;
						case "gt":
							health.Gt = int.Parse(args[1]);
							break;
						case "lt":
							health.Lt = int.Parse(args[1]);
							break;
					}
					filter = health;
					break;
				case "Is":
				case "NotIs":
		
					(filter as IsPlayerFilter).Property = args[1];
					break;
			}
			return filter;
		}
		
		/// <summary>
		/// The numeric filters take "op:number", so "gte:2" sets Gte to 2. Named takes
		/// comma-separated names after the colon, and Ids takes comma-separated integers, so
		/// "x:4,7" gives 4 and 7. CanAttack takes no arguments.
		/// </summary>
		private static TargetCardFilter GetFilter(string classType, string initValue) {
			string[] args = initValue.Split(':');
			TargetCardFilter filter = TargetCardFilter.GetInstance(classType);
			switch (classType) {
				case "Health":
				case "Offense":
				case "Defense":
				case "Damage":
					EqualityCardFilter numberFilter = filter as EqualityCardFilter;
					switch (args[0].ToLowerInvariant()) {
						case "eq":
							numberFilter.Eq = int.Parse(args[1]);
							break;
						case "gt":
							numberFilter.Gt = int.Parse(args[1]);
							break;
						case "lt":
							numberFilter.Lt = int.Parse(args[1]);
							break;
						case "gte":
							numberFilter.Gte = int.Parse(args[1]);
							break;
						case "lte":
							numberFilter.Lte = int.Parse(args[1]);
							break;
					}
					filter = numberFilter;
					break;
				case "Named":
					(filter as NamedCardFilter).Names = args[1].Split(',');
					break;
				case "Is":
				case "NotIs":
					(filter as PropertyCardFilter).Property = args[1];
					break;
				case "Ids":
					(filter as IdsCardFilter).Ids = args[1].Split(',').Select(int.Parse).ToArray();
					break;
				case "CanAttack":
					break;
				case "CanBlock":
				// CanBlock reads comma-separated key:bool pairs such as
				// "IgnorePhase:true,IgnoreLocation:false"; other keys are skipped.
				string[] vals = initValue.Split(',');
					foreach (string val in vals) {
						args = val.Split(':');
						switch (args[0]) {
							case "IgnorePhase":
								(filter as CanBlockCardFilter).IgnorePhase = bool.Parse(args[1]);
								break;
							case "IgnoreLocation":
								(filter as CanBlockCardFilter).IgnoreLocation = bool.Parse(args[1]);
								break;
						}
					}
					break;
				case "Position":
					(filter as PositionCardFilter).Position = (CardPosition)Enum.Parse(typeof(CardPosition), args[1]);
					break;
				case "IsCost":
					(filter as IsCostCardFilter).Cost = int.Parse(args[1]);
					break;
			}
			return filter;
		}
		
		/// <summary>
		/// The element name selects the ability class. Power elements are parsed afresh by
		/// GetPower, and the instance created here is dropped.
		/// </summary>
		private Ability GetAbility(XmlElement el) {
			Ability ability = Ability.GetInstance(el.Name);
			ability.SetAttributesFromXml(el);
			
			if (ability is Power) {
				return GetPower(el);
			}
			
			if (ability is ContinuousAbility) {
				ContinuousAbility cont = ability as ContinuousAbility;
				
				if (el.HasElement("Conditions")) {
					cont.Conditions = el.GetRequiredElement("Conditions").GetElements().Select(
					e => GetCondition(e)).ToList();
				}
				
				if (el.HasElement("TargetSelector")) {
					// Continuous abilities default ExcludeUntargetable to true. Effects is
					// required and may hold several effects.
					cont.TargetSelector = ParseTargetSelector(el.GetElements("TargetSelector").First(), true);
				}
				
				cont.Effects = el.GetRequiredElement("Effects").GetElements().Select(
					e => GetEffect(e)).ToList();
				
				cont.SetAttributesFromXml(el);
				
				return cont;
			}
			
			if (el.HasElement("Conditions")) {
				ability.Conditions = el.GetRequiredElement("Conditions").GetElements().Select(
				e => GetCondition(e)).ToList();
			}
			
			// Other abilities need an Effect element with exactly one child.
			ability.Effect = GetEffect(el.GetRequiredElement("Effect").OnlyChildElement());
			
			return ability;
		}
		
		/// <summary>
		/// Always builds a plain Power whatever the element is named. It is used for ability
		/// elements and for the children of Choices and Powers.
		/// </summary>
		private Power GetPower(XmlElement el) {
			Power power = new Power();
			power.SetAttributesFromXml(el);
			
			power.Effect = GetEffect(el.GetRequiredElement("Effect").OnlyChildElement());
			
			if (el.HasElement("Conditions")) {
				power.Conditions = el.GetRequiredElement("Conditions").GetElements().Select(
				e => GetCondition(e)).ToList();
			}

			if (el.HasElement("Costs")) {
				foreach (XmlElement pcEl in el.GetRequiredElement("Costs").GetElements()) {
					// Each Costs child's name picks its PowerCost class, which is configured from
					// its attributes.
					PowerCost pc = PowerCost.GetInstance(pcEl.Name);
					pc.SetAttributesFromXml(pcEl);
					power.Costs.Add(pc);
				}
			}
			return power;
		}
		
		/// <summary>
		/// Builds a condition tree recursively. A selector can come from SelectCards, SelectPlayers
		/// or a TargetSelector child. These are checked in that order, and a later one overwrites
		/// an earlier one. Attributes are applied last.
		/// </summary>
		public Condition GetCondition(XmlElement el) {
			string type = el.Name;
			// Only a leading "If" is stripped, so "IfX" and "X" name the same condition class.
			if (type.IndexOf("If") == 0) {
				type = type.Substring(2);
			}
			Condition condition = Condition.GetInstance(type);
			if (el.HasElement("Conditions")) {
				foreach (XmlElement e in el.GetRequiredElement("Conditions").GetElements()) {
					condition.Conditions.Add(GetCondition(e));
				}
			}
			
			if (el.HasAttribute("SelectCards")) {
				string val = el.GetAttribute("SelectCards");
				if (val.StartsWith("ref:")) {
					// "ref:abc" looks up "abc" in the refs cache; any text after a second colon is
					// dropped.
					condition.TargetSelector = GetTargetSelector(val.Split(':')[1]);
				}
				else { 
					condition.TargetSelector = ParseCardsTargetSelector(el.GetAttribute("SelectCards"), false); 
				}
			}

			if (el.HasAttribute("SelectPlayers")) {
				string val = el.GetAttribute("SelectPlayers");
				if (val.StartsWith("ref:")) {
					condition.TargetSelector = GetTargetSelector(val.Split(':')[1]);
				}
				else { 
					condition.TargetSelector = ParsePlayerTargetSelector(el.GetAttribute("SelectPlayers"), false); 
				}
			}
			
			if (el.HasElement("TargetSelector")) {
				condition.TargetSelector = ParseTargetSelector(el.GetElements("TargetSelector").First(), false);
			}
			
			// Filters uses the same Name(args) syntax as the string selectors and is read only for
			// CardFilterCondition.
			if (condition is CardFilterCondition && el.HasAttribute("Filters")) {
				// {ClassRef}({ClassDependentString})+{ClassRef}({ClassDependentString})+...
				string[] parts = el.GetAttribute("Filters").Split('+');
				List<TargetCardFilter> filters = new List<TargetCardFilter>();
				foreach (string part in parts) {
					string[] args = part.Split('(', ')');
					filters.Add( GetFilter( args[0], args.Length > 1 ? args[1] : string.Empty ) );
				}				
				(condition as CardFilterCondition).Filters = filters;
			}
			
			condition.SetAttributesFromXml(el);
			
			return condition;
		}
		
		/// <summary>
		/// Element form of a player entry: each child element's name picks the filter class, which
		/// is configured from its attributes.
		/// </summary>
		private TargetSelectorPlayer ParseTargetSelectorPlayer(XmlElement e){
			TargetSelectorPlayer target = new TargetSelectorPlayer();
			target.SetAttributesFromXml(e);
			target.PlayerFilters = e.GetElements().Select(
			                                              (ce) =>{
				var ctf = TargetPlayerFilter.GetInstance(ce.Name);
				ctf.SetAttributesFromXml(ce);
				return ctf;
			}
			                                              ).ToArray();
			return target;
		}
		
		/// <summary>
		/// Element form of a location entry, built the same way as player entries but with card
		/// filters.
		/// </summary>
		private TargetSelectorLoc ParseTargetSelectorLoc(XmlElement e){
			TargetSelectorLoc loc = new TargetSelectorLoc ();
			loc.SetAttributesFromXml(e);
			loc = loc.SetCardFilters( e.GetElements().Select(
			                                                 (ce) =>{
				var ctf = TargetCardFilter.GetInstance(ce.Name);
				ctf.SetAttributesFromXml(ce);
				return ctf;
			}
			                                                 ).ToArray());
			return loc;
		}
		
		/// <summary>
		/// Dispatches on the concrete effect type and recurses for nested effects.
		/// </summary>
		private Effect GetEffect(XmlElement el) {
			Effect effect = Effect.GetInstance(el.Name);
			// This block does not return. A TargetedEffect that matches no later branch reaches
			// the final SetAttributesFromXml call, so its attributes are applied twice.
			if (effect is TargetedEffect) {
				if (el.HasElement("TargetSelector")) {
					(effect as TargetedEffect).TargetSelector = ParseTargetSelector(el.GetElements("TargetSelector").First(), true);
				}

				if (el.HasElement("NextEffect")) {
					(effect as TargetedEffect).NextEffect = GetEffect(el.GetChildElement("NextEffect").OnlyChildElement());
				}

				// The element's inner text becomes the Lua script.
				if (el.HasElement("LuaScript")) {
					(effect as TargetedLuaEffect).LuaScript =  el.GetChildElement("LuaScript").InnerText;
				}

				if (el.HasElement("Evaluations")) {
					// add evals
					foreach (XmlElement evalEl in el.GetRequiredElement("Evaluations").ChildNodes.OfType<XmlElement>() ) {
						CardEval evl = new CardEval();
						evl.SetAttributesFromXml(evalEl);
						foreach (XmlElement me in evalEl.ChildNodes.OfType<XmlElement>()) {
							evl.Modifiers.Add( GetMod(me) );
						}
						(effect as TargetedEffect).Evals.Add(evl);
					}
				}
				effect.SetAttributesFromXml(el);
			}
			
			// Each child of the required Choices element is parsed as a Power.
			if (effect is ChoiceEffect) {
				ChoiceEffect ce = (ChoiceEffect) effect;
				foreach(XmlElement choiceEle in el.GetRequiredElement("Choices").ChildNodes.OfType<XmlElement>()) {
					Power power = GetPower(choiceEle);
					ce.Choices.Add(power);
				}
				ce.SetAttributesFromXml(el);
				return ce;
			}
			
			if (effect is SelectorEffect) {
				SelectorEffect se = (SelectorEffect) effect;
				// FinalEffect is parsed recursively and cast to TargetedEffect. TargetSelector is
				// required, with ExcludeUntargetable defaulting to false.
				Effect finalEffect = GetEffect(el.GetChildElement("FinalEffect").OnlyChildElement());
				se.FinalEffect = (TargetedEffect)finalEffect;
				se.TargetSelector = ParseTargetSelector(el.GetRequiredElement("TargetSelector"), false);
				se.SetAttributesFromXml(el);
				return se;
			}
			
			if (effect is PlayerDrivenEffect) {
				PlayerDrivenEffect pde = (PlayerDrivenEffect) effect;
				Effect finalEffect = GetEffect(el.GetChildElement("FinalEffect").OnlyChildElement());
				pde.FinalEffect = (TargetedEffect)finalEffect;
				pde.TargetSelector = ParseTargetSelector(el.GetRequiredElement("TargetSelector"), false);
				pde.SetAttributesFromXml(el);
				return pde;
			}

			if (effect is AssignDamageEffect) {
				AssignDamageEffect ade = (AssignDamageEffect) effect;
				// Damage assignment requires a TargetSelector, with ExcludeUntargetable defaulting
				// to true.
				ade.TargetSelector = ParseTargetSelector(el.GetRequiredElement("TargetSelector"), true);

				if (el.HasElement("Evaluations")) {
					foreach (XmlElement evalEl in el.GetRequiredElement("Evaluations").ChildNodes.OfType<XmlElement>() ) {
						CardEval evl = new CardEval();
						evl.SetAttributesFromXml(evalEl);
						foreach (XmlElement me in evalEl.ChildNodes.OfType<XmlElement>()) {
							evl.Modifiers.Add( GetMod(me) );
						}
						ade.Evals.Add(evl);
					}
				}
				ade.SetAttributesFromXml(el);
				return ade;
			}

			if (effect is SequenceEffect) {
				SequenceEffect effs = (SequenceEffect) effect;
				// Each child of the required Powers element becomes a Power, run as a sequence.
				foreach(XmlElement eleEle in el.GetRequiredElement("Powers").ChildNodes.OfType<XmlElement>()) {
					Power power = GetPower(eleEle);
					effs.Powers.Add(power);
				}
				effs.SetAttributesFromXml(el);
				return effs;
			}

			if (effect is TargetedSeqEffect) {
				TargetedSeqEffect effs = effect as TargetedSeqEffect;
				// Same Powers layout as SequenceEffect, but stored as an array.
				effs.Powers = el.GetRequiredElement("Powers").GetElements().Select((e)=>GetPower(e)).ToArray();
				effs.SetAttributesFromXml(el);
				return effs;
			}
			
			effect.SetAttributesFromXml(el);
			return effect;
		}
	}
}
