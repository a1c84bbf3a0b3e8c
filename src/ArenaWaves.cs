/*
 * Runs an endless arena: each wave picks a random variation from the wave table, queues common,
 * uncommon and special spawns, may place a bonus box and may offer a mercenary. Game events feed
 * per-goal counters, coin and score totals, and overkill streaks. Update shows queued notices,
 * completes goals whose counters reach their limit, and starts the next wave once the spawn
 * scenario has reported completion and no enemies are attacking. The static goal methods keep the
 * player's set of challenges filled from the game data, and this component can also use them
 * without an active arena.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.Localization;


public class ArenaWaves : SpawnScenario
{
	/// <summary>
	/// -1 lies below any wave key, so the first Generate moves up to the lowest wave that is at or
	/// above it, unless Start has set a starting wave.
	/// </summary>
	private int currentWave = -1;
	private string currentVariation;
	/// <summary>
	/// Complete sets this flag; Update reads it to advance the wave, so the next wave does not
	/// start while enemies are still attacking.
	/// </summary>
	private bool subComplete;
	/// <summary>
	/// Names of the weapons the player fired in the current wave; Update groups them by slot to
	/// award the only-one-slot goals, then clears the set.
	/// </summary>
	private HashSet<string> usedWeaponsInWave = new HashSet<string>();
	
	/// <summary>
	/// Inactive template boxes found under the mission; Generate clones one of them as
	/// "BonusBoxCurrent".
	/// </summary>
	private List<GameObject> bonusBoxes;
	/// <summary>
	/// The first wave entry with a nonzero bonus chance, or null when there is no entry or the roll
	/// failed.
	/// </summary>
	private GameData.ArenaWavesData bonusInfo;
	
	private Dictionary<string, GameData.ArenaGoalsData> allGoals;
	/// <summary>
	/// The same dictionary object as PlayerData.ArenaGoals, so completing, removing or resetting a
	/// goal here changes saved player data.
	/// </summary>
	private Dictionary<string, PlayerData.ArenaGoalInfo> currentGoals;
	private GameData.ArenaConf conf;
	private int OverkillHeadshots;
	private int OverkillDismembers;
	private int OverkillHands;
	/// <summary>
	/// Set on each player kill and cleared by the matching headshot or dismemberment event; if the
	/// flag is still set when Update runs, that kill broke the streak.
	/// </summary>
	private bool killForHeadshot;
	private bool killForDismember;
	/// <summary>
	/// Each wave adds a timer with the count of kills made while it runs; timers overlap, and the
	/// "kill_time" goal takes the highest count.
	/// </summary>
	private Dictionary<CountdownTimer, int> killTimers = new Dictionary<CountdownTimer, int>();
	
	/// <summary>
	/// Inactive survivor templates; a hired mercenary is a clone of each of them.
	/// </summary>
	private List<Survivor> mercenaries;
	private bool mercWasHired;
	/// <summary>
	/// Cleared once the player declines the popup, so the offer is not repeated in this session.
	/// </summary>
	private bool askForMerc = true;
	
	private int revives;
	public void OnRevived() { revives ++; }

	[System.NonSerialized]
	public int scoreTotal, xpTotal, softTotal, hardTotal;
	
	/// <summary>
	/// Short notices (overkills) and long notices (waves, goals) share one timer, so only one
	/// notice is shown at a time.
	/// </summary>
	private Queue<string> notifies = new Queue<string>();
	private Queue<string> notifiesLong = new Queue<string>();
	private CountdownTimer notifiesTimer = new CountdownTimer();
	
	
	protected override void Awake()
	{
		base.Awake();
		
		LogTo("Mission.Arena");
	}

	protected override void Start()
	{
		base.Start();
		
		// int.Parse throws if startFrom is not a number; the value is cleared so that it is used
		// only once.
		if (Singleton.PlayerData.startFrom != string.Empty)
		{
			currentWave = int.Parse(Singleton.PlayerData.startFrom);
			Singleton.PlayerData.startFrom = string.Empty;
		}
		
		allGoals = Singleton.GameData.arenaGoals;
		currentGoals = Singleton.PlayerData.ArenaGoals;
		conf = Singleton.GameData.arenaConf;
		
		// Called for its side effect of topping up the player's goal set; the dictionary of new
		// goals that it returns is not needed here.
		RefreshGoals();
		
		Scene.Player.OnHurtExternal += OnHurtPlayer;
		
		Singleton.GameEvents.OnWeaponShot += OnWeaponShot;
		Singleton.GameEvents.OnEnemyHit += OnEnemyHit;
		Singleton.GameEvents.OnEnemyKill += OnEnemyKill;
		Singleton.GameEvents.OnEnemyHeadshot += OnEnemyHeadshot;
		Singleton.GameEvents.OnEnemyDismemberment += OnEnemyDismemberment;
		Singleton.GameEvents.OnEnemyMutilated += OnEnemyMutilated;

		// Each goal is listed as key~type with counter/limit, for example "kill_common~a (3/10)".
		Singleton.FpsCounter.debugInfo += delegate { return "goals: " + string.Join(", ", ((from p in currentGoals select string.Format("{0}~{1} ({2}/{3})", p.Key, p.Value.type, p.Value.counter, PlayerData.ArenaGoalInfo.LimitForType(p.Value.type, allGoals[p.Key]))).ToArray())); };
		Singleton.FpsCounter.debugInfo += delegate { return string.Format("overkill head: {0}, dismember: {1}, hand: {2}", OverkillHeadshots, OverkillDismembers, OverkillHands); };
	}

	public bool IsBonusRewardHard()
	{
		return bonusInfo != null ? bonusInfo.BonusType == "hard" : false;
	}
	
	public string GetText()
	{
		return Strings.GetString("Wave") + " " + currentWave;
	}
	
	public void OnActivate()
	{
		// Clones of these templates become the live bonus box, so the templates themselves are
		// hidden.
		bonusBoxes = Util.FindCustomChildren(Scene.Mission, o => o.name == "BonusBox_");
		bonusBoxes.ForEach(b => b.SetActiveRecursively(false));
		
		mercenaries = Util.FindObjectsOfType<Survivor>().ToList();
		mercenaries.ForEach(s => s.gameObject.SetActiveRecursively(false));
		
		Generate();
	}
	
	private void SuggestMerc()
	{
		ConsumableShopItem mercItem = Singleton.ShopData.GetConsumableShopItemByItem("Mercenary");
		
		MercenaryHiringPopup popup = Util.CreateGameObject("MercenaryHiringPopup").GetComponent<MercenaryHiringPopup>();
		popup.YesButtonLabel.Text = string.Format("{0} (^{1})", Strings.GetString("Yes"), mercItem.Price);
		// Purchase only starts the buy; the mercenaries are spawned by the purchased handler when
		// OnActualPurchase fires.
		GUIUtils.HookButton(popup.YesButton, () => { mercWasHired = true; mercItem.Purchase(); });
		
		// The delegate is declared null before it is assigned, so that its body can unsubscribe
		// itself after the first purchase.
		System.Action purchased = null;
		purchased = () =>
		{
			popup.Close();
			mercItem.Use();
			
			// Each survivor template is cloned at its own position, has the clone name suffix
			// removed and is activated.
			mercenaries.ForEach(s => Util.RemoveClonePostfix((GameObject) Object.Instantiate(s.gameObject, s.transform.position, s.transform.rotation)).SetActiveRecursively(true));
			
			mercItem.OnActualPurchase -= purchased;
		};
		mercItem.OnActualPurchase += purchased;
		
		// Declining also unsubscribes the handler, so a later purchase of the same item elsewhere
		// does not spawn mercenaries.
		GUIUtils.HookButton(popup.NoButton, () =>
		{
			popup.Close();
			askForMerc = false;
			mercItem.OnActualPurchase -= purchased;
		});
		
		Singleton.UI.PopupManager.AddPopup(popup);
	}

	protected override void OnDestroy()
	{
		if (Scene.Exists() && Scene.Player)
		{
			Scene.Player.OnHurtExternal -= OnHurtPlayer;
		}
		
		if (Singleton.Exists())
		{
			Singleton.GameEvents.OnWeaponShot -= OnWeaponShot;
			Singleton.GameEvents.OnEnemyHit -= OnEnemyHit;
			Singleton.GameEvents.OnEnemyKill -= OnEnemyKill;
			Singleton.GameEvents.OnEnemyHeadshot -= OnEnemyHeadshot;
			Singleton.GameEvents.OnEnemyDismemberment -= OnEnemyDismemberment;
			Singleton.GameEvents.OnEnemyMutilated -= OnEnemyMutilated;
		}
		
		if (Singleton.Exists())
		{
			// Goals whose Save value is not "+" lose their progress when the arena ends; only the
			// "+" goals carry their counters into the next session.
			new Dictionary<string, PlayerData.ArenaGoalInfo>(currentGoals).Where(p => allGoals[p.Key].Save != "+").ToList().ForEach(p => currentGoals[p.Key].counter = 0);
		}
		
		base.OnDestroy();
	}
	
	private void NotifyOverkill(string text, int score)
	{
		Notify(false, text, score, 0, 0, 0);
	}
	
	private void NotifyWave(string text)
	{
		Notify(true, text, 0, 0, 0, 0);
	}
	
	private void NotifyGoal(string text, int score, int xp, int soft, int hard)
	{
		Notify(true, text, score, xp, soft, hard);
	}
	
	/// <summary>
	/// The parameters are ordered score, soft, xp, hard, while NotifyGoal takes score, xp, soft,
	/// hard and passes them on in its own order; CompleteGoal passes Soft in the xp slot, so the
	/// two swaps together put Soft into soft, and changing any one of the three orders moves the
	/// values.
	/// </summary>
	private void Notify(bool showLong, string text, int score, int soft, int xp, int hard)
	{
        string s = string.Empty;
        // The nonzero parts are joined with ", ", for example score 50 and xp 10 give "Score +50,
        // XP +10".
        if (score != 0) s += string.Format("{0}{1} +{2}", s != string.Empty ? ", " : string.Empty, Strings.GetString("Score"), score);
		if (soft != 0) s += string.Format("{0}{1} +{2}", s != string.Empty ? ", " : string.Empty, "@", soft);
        if (xp != 0) s += string.Format("{0}{1} +{2}", s != string.Empty ? ", " : string.Empty, Strings.GetString("XP"), xp);
        if (hard != 0) s += string.Format("{0}{1} +{2}", s != string.Empty ? ", " : string.Empty, "^", hard);

        // The reward line goes under the text only when both are present.
        if (text != string.Empty && s != string.Empty) s = "\n" + s;
		
		if (showLong)
		{
			notifiesLong.Enqueue(text + s);
		}
		else
		{
			notifies.Enqueue(text + s);
		}

		// Only the score is scaled by the combo ratio and rounded down: 50 at ratio 1.5 adds 75.
		// The other totals are added unscaled.
		scoreTotal += Mathf.FloorToInt(score * Scene.Mission.GetComponent<ComboCounter>().Ratio());
		xpTotal += xp;
		softTotal += soft;
		hardTotal += hard;
	}
	
	private void Score(int score)
	{
		scoreTotal += Mathf.FloorToInt(score * Scene.Mission.GetComponent<ComboCounter>().Ratio());
	}

	private void ScoreSoft(int soft)
	{
		softTotal += soft;
	}
	
	protected override void Generate()
	{
		var waves = Singleton.GameData.arenaWaves;
		
		var isLooped = false;
		// When no wave key is at or above currentWave, the number steps down to the highest
		// defined wave, and that wave then repeats without a wave notice. Otherwise it steps up to
		// the next defined key: with keys 1, 2 and 5, wave 3 becomes 5.
		if (waves.Where(p => p.Key >= currentWave).Count() == 0)
		{
			isLooped = true;
			while (!waves.ContainsKey(currentWave)) currentWave--;
		}
		while (!waves.ContainsKey(currentWave)) currentWave++;
		
		var variation = Util.RandomFrom(waves[currentWave].Select(p => p.Key));
		subComplete = false;
	
		if (!isLooped) NotifyWave(string.Format(Strings.GetString("Wave {0} incoming!"), currentWave));
		// Started as each wave begins; see killTimers.
		killTimers.Add(new CountdownTimer(120), 0);
		// Removes the previous wave's bonus box whether or not a new one is placed.
		Object.Destroy(Util.Find("/BonusBoxCurrent"));
		
		var info = waves[currentWave][variation];
		var bonus = info.Where(w => w.BonusChance != 0).ToList();
		// Only the first entry that has a bonus chance is used; when the roll fails, bonusInfo is
		// nulled so that IsBonusRewardHard reports false.
		bonusInfo = bonus.Count() > 0 ? bonus[0] : null;
		if (bonusInfo != null && Util.Chance(bonusInfo.BonusChance))
		{
			var origin = Util.RandomFrom<GameObject>(bonusBoxes);
			var box = Instantiate(origin, origin.transform.position, origin.transform.rotation) as GameObject;
			box.name = "BonusBoxCurrent";
			Util.SetParent(box, null);
			box.SetActiveRecursively(true);
		}
		else
		{
			bonusInfo = null;
		}
		
		// The offer appears only while there are no survivors in the scene and the player has not
		// declined it.
		if (Scene.Survivors.Count == 0 && askForMerc) SuggestMerc();
		
		foreach (var wave in info)
		{
			// An entry without a tempo uses an interval of 2.
			var tempo = wave.Tempo != 0 ? wave.Tempo : 2;
			
			// Each entry starts its common, uncommon and special sequences with the same delay and
			// interval; a tier above 1 passes 100 instead of 0 to the spawner.
			AddSpawnSequence(wave.CommonAmount, Scene.Spawner.CommonOrUncommonZombie(0f, wave.CommonTier > 1 ? 100f : 0f, 0f), delay: wave.Delay, interval: tempo);
			
			var uncommons = Util.MakeChoice(wave.Uncommon);
			// The index is shared by the spawn lambda and advances on each spawn. The specials
			// use their own index so each list is read from its start.
			int index = 0;
			AddSpawnSequence(uncommons.Count, () => Scene.Spawner.UncommonZombie((Spawner.UncommonType) System.Enum.Parse(typeof(Spawner.UncommonType), uncommons[index++], true), wave.UncommonTier > 1 ? 100 : 0).Invoke(), delay: wave.Delay, interval: tempo);
			
			var specials = Util.MakeChoice(wave.Special);
			int specialIndex = 0;
			AddSpawnSequence(specials.Count, () => Scene.Spawner.SpecialZombie((Spawner.SpecialType) System.Enum.Parse(typeof(Spawner.SpecialType), specials[specialIndex++], true), wave.SpecialTier > 1 ? 100 : 0).Invoke(), delay: wave.Delay, interval: tempo);
		}
		
		GameAnalytics.LogAMFinishedWave(Singleton.PlayerData.Level, currentWave, scoreTotal, revives, mercWasHired ? 1 : 0);
		
		base.Generate();
	}
	
	/// <summary>
	/// Only marks that this wave's spawning has finished; the wave advances in Update.
	/// </summary>
	protected override void Complete()
	{
		subComplete = true;
	}
	
	protected override void Update()
	{
		// Short notices are checked first, so while any are queued they take the timer before long
		// ones.
		if (notifies.Count > 0 && !notifiesTimer.IsRunning())
		{
			Singleton.UI.Hud.ShowNotifier(notifies.Dequeue());
			notifiesTimer.Run(1f);
		}
		if (notifiesLong.Count > 0 && !notifiesTimer.IsRunning())
		{
			Singleton.UI.Hud.ShowNotifierLong(notifiesLong.Dequeue());
			notifiesTimer.Run(3f);
		}
		
		if (Util.DoRarely(this, "goals_recheck", 0.5f))
		{
			// Iterates over a copy because CompleteGoal removes entries from currentGoals.
			new Dictionary<string, PlayerData.ArenaGoalInfo>(currentGoals).Where(p => p.Value.counter >= PlayerData.ArenaGoalInfo.LimitForType(p.Value.type, allGoals[p.Key])).ToList().ForEach(p => CompleteGoal(p.Key, p.Value.type));
		}
		
		// A player kill with no headshot or fatal dismemberment before this Update resets that
		// streak to zero.
		if (killForHeadshot) {OverkillHeadshots = 0; killForHeadshot = false;}
		if (killForDismember) {OverkillDismembers = 0; killForDismember = false;}
		
		// At 3 the counter is bumped to 4 so the first notice fires only once; the next counted
		// event makes it 5 and the following one 6, so the second notice, worth the base score
		// times overkillSecondMod rounded up, follows two events later and resets the streak.
		if (OverkillHeadshots == 3) {NotifyOverkill(Strings.GetString("3 HEADS OFF!"), conf.overkillHead); OverkillHeadshots++;}
		if (OverkillHeadshots == 6) {NotifyOverkill(Strings.GetString("BEHEADER!"), Mathf.CeilToInt(conf.overkillHead * conf.overkillSecondMod)); OverkillHeadshots = 0;}
		if (OverkillDismembers == 3) {NotifyOverkill(Strings.GetString("TRIPLE MUTILATION!"), conf.overkillDismember); OverkillDismembers++;}
		if (OverkillDismembers == 6) {NotifyOverkill(Strings.GetString("SPLATTERHOUSE!"), Mathf.CeilToInt(conf.overkillDismember * conf.overkillSecondMod)); OverkillDismembers = 0;}
		if (OverkillHands == 3) {NotifyOverkill(Strings.GetString("3 HANDS DETACHED!"), conf.overkillHands); OverkillHands++;}
		if (OverkillHands == 6) {NotifyOverkill(Strings.GetString("HANDS OFF ME!"), Mathf.CeilToInt(conf.overkillHands * conf.overkillSecondMod)); OverkillHands = 0;}
		
		// When this branch runs, base.Update is skipped for that frame.
		if (Util.DoRarely(this, "completion_recheck", 0.5f) && subComplete && Scene.AttackingEnemies.Count == 0)
		{
			Increment("survive");
			// "only_*" goals are counted only when every weapon fired this wave came from one
			// slot.
			var slots = usedWeaponsInWave.GroupBy(w => HumanInventory.SlotOfWeapon(w));
			var fromSlot = slots.Count() == 1 ? slots.First().Key.ToString() : string.Empty;
			if (fromSlot == "handgun") Increment("only_handgun");
			if (fromSlot == "shotgun") Increment("only_shotgun");
			if (fromSlot == "assault") Increment("only_assault");
			if (fromSlot == "melee") Increment("only_melee");
			usedWeaponsInWave.Clear();

			currentWave ++;
			Generate();
		}
		else
		{
			base.Update();
		}
	}
	
	/// <summary>
	/// True for a daily ("d") goal once a full day has passed since the last daily goal was issued.
	/// </summary>
	public static bool IsObsolete(string goal)
	{
		var current = Singleton.PlayerData.ArenaGoals;
		return current.ContainsKey(goal) && current[goal].type == "d" && System.DateTime.Now >= Singleton.PlayerData.LastArenaDailyGoalReceived + new System.TimeSpan(1, 0, 0, 0);
	}
	
	/// <summary>
	/// Returns only the goals added by this call, and clears the list of goals completed last time.
	/// </summary>
	public static Dictionary<string, PlayerData.ArenaGoalInfo> RefreshGoals()
	{
		var myGoals = Singleton.PlayerData.ArenaGoals;
		var allGoals = Singleton.GameData.arenaGoals;
		var result = new Dictionary<string, PlayerData.ArenaGoalInfo>();

		Singleton.PlayerData.LastCompletedArenaGoals.Clear();
		
		// After a day, every daily goal is dropped, and one random goal from the game data is
		// issued as the new daily goal with a fresh timestamp.
		if (System.DateTime.Now >= Singleton.PlayerData.LastArenaDailyGoalReceived + new System.TimeSpan(1, 0, 0, 0))
		{
			foreach (var goal in (from p in myGoals where p.Value.type == "d" select p.Key).ToList())
			{
				myGoals.Remove(goal);
			}
			if ((from p in myGoals where p.Value.type == "d" select p.Key).Count() == 0)
			{
				Singleton.PlayerData.LastArenaDailyGoalReceived = System.DateTime.Now;

				var goal = (from n in (from p in allGoals select p.Key).ToList().Shuffled() select n).First();
				myGoals[goal] = new PlayerData.ArenaGoalInfo { type = "d" };
				result[goal] = myGoals[goal];
			}
		}

		// Tops up the non-daily goals to three, one at a time, taking the first candidate from
		// QueryAllGoals that is neither held nor already completed as that key~type pair; it stops
		// early when no candidate is left.
		while ((from p in myGoals where p.Value.type != "d" select p).Count() < 3)
		{
			var foundNew = false;
			foreach (var goal in QueryAllGoals()) {
				if (myGoals.ContainsKey(goal.Key)) {
					continue;
				}
				if (Singleton.PlayerData.CompletedArenaGoals.Contains(goal.Key + "~" + goal.Value)) {
					continue;
				}
				myGoals[goal.Key] = new PlayerData.ArenaGoalInfo { type = goal.Value };
				result[goal.Key] = myGoals[goal.Key];
				foundNew = true;
				break;
			}
			if (!foundNew) break;
		}

		return result;
	}
	
	/// <summary>
	/// Yields every goal once as type "a", then again as "b", then as "c", so a goal is offered at
	/// a later type only after its earlier types have been completed or skipped.
	/// </summary>
	public static System.Collections.Generic.IEnumerable<KeyValuePair<string, string>> QueryAllGoals()
	{
		var allGoals = Singleton.GameData.arenaGoals;

		foreach (var type in new string[]{"a", "b", "c"}) {
			// The shuffle runs before the stable OrderBy, so goals with equal Order come out in
			// random order while lower natural Order values still come first.
			foreach (var goal in (from p in allGoals select p.Key).ToList().Shuffled().OrderBy(g => allGoals[g].Order, new Util.NaturalComparer())) {
				yield return new KeyValuePair<string, string>(goal, type);
			}
		}
	}
	
	private void CompleteGoal(string goal, string type)
	{
		// The localized goal name serves as a format string, so a {0} in it shows the goal's limit
		// for its type.
		NotifyGoal(string.Format(Strings.GetString("Challenge completed:") + " " + Strings.GetString(allGoals[goal].Name), PlayerData.ArenaGoalInfo.LimitForType(currentGoals[goal].type, allGoals[goal])), allGoals[goal].Score, allGoals[goal].Soft, allGoals[goal].Xp, allGoals[goal].Hard);
		// Completion is recorded per key and type, which lets RefreshGoals offer the same goal
		// again at another type.
		Singleton.PlayerData.CompletedArenaGoals.Add(goal + "~" + type);
		Singleton.PlayerData.LastCompletedArenaGoals[goal] = currentGoals[goal];
		currentGoals.Remove(goal);
	}
	
	/// <summary>
	/// Marks every held goal as completed and empties the player's goal set, without notices or
	/// rewards.
	/// </summary>
	public static void CompleteAllCurrentGoals()
	{
		var myGoals = Singleton.PlayerData.ArenaGoals;
		foreach (var c in new Dictionary<string, PlayerData.ArenaGoalInfo>(myGoals)) {
			var goal = c.Key;
			var type = c.Value.type;
			Singleton.PlayerData.CompletedArenaGoals.Add(goal + "~" + type);
			Singleton.PlayerData.LastCompletedArenaGoals[goal] = myGoals[goal];
			myGoals.Remove(goal);
		}
	}

	/// <summary>
	/// Each goal has an optional "_x" variant that receives the same update.
	/// </summary>
	private void Increment(string goal)
	{
		if (currentGoals.ContainsKey(goal)) currentGoals[goal].counter ++;
		if (currentGoals.ContainsKey(goal + "_x")) currentGoals[goal + "_x"].counter ++;
	}
	private void Set(string goal, int value)
	{
		if (currentGoals.ContainsKey(goal)) currentGoals[goal].counter = value;
		if (currentGoals.ContainsKey(goal + "_x")) currentGoals[goal + "_x"].counter = value;
	}
	
	private void OnHurtPlayer(DamageInfo info)
	{
		Set("kill_unharmed", 0);
	}
	private void OnWeaponShot(Character character, Weapon weapon, int pellets)
	{
		if (character is Player)
		{
			usedWeaponsInWave.Add(weapon.name);
		}
	}
	private void OnEnemyHit(Character character, Unit unit, Weapon weapon, Consumable consumable, float damage)
	{
	}
	private void OnEnemyKill(Character character, Unit unit, Weapon weapon, Consumable consumable)
	{
		// Checks are independent, so one kill can update several goals, such as "kill_uncommon"
		// and "kill_uncommon_2".
		if (unit is Zombie && !(unit is Uncommon) ) {Increment("kill_common"); Score(conf.scoreCommon); ScoreSoft(conf.softCommon);}
		if (unit is Uncommon) {Increment("kill_uncommon"); Score(conf.scoreUncommon); ScoreSoft(conf.softUncommon);}
		if (unit.name == "Uncommon1") Increment("kill_uncommon_1");
		if (unit.name == "Uncommon2") Increment("kill_uncommon_2");
		if (unit.name == "Uncommon3") Increment("kill_uncommon_3");
		if (unit.name == "PiperMinion") Increment("kill_piperminion");
		if (unit is Special && !(unit is PiperMinion) ) {Increment("kill_special"); Score(conf.scoreSpecial); ScoreSoft(conf.softSpecial);}
		if (unit.name == "Piper" || unit.name == "PiperBoss") Increment("kill_piper");
		if (unit.name == "Thrower") Increment("kill_thrower");
		if (unit.name == "Charger") Increment("kill_charger");
		if (unit.name == "Bomber") Increment("kill_bomber");
		if (unit.name == "Spitter") Increment("kill_spitter");
		
		Increment("kill_unharmed");
		
		// Runs over a copy so that expired timers can be removed; each live timer counts this
		// kill.
		foreach (var kv in new Dictionary<CountdownTimer, int>(killTimers))
		{
			if (!kv.Key.IsRunning()) killTimers.Remove(kv.Key);
			else killTimers[kv.Key]++;
		}
		// With no live timers the goal is set to 0.
		Set("kill_time", killTimers.Count > 0 ? new List<int>(from p in killTimers select p.Value).Max() : 0);
		
		if (character is Player)
		{
			var fromSlot = weapon != null ? HumanInventory.SlotOfWeapon(weapon.name).ToString() : string.Empty;
			if (fromSlot == "handgun") Increment("weapon_handgun");
			if (fromSlot == "shotgun") Increment("weapon_shotgun");
			if (fromSlot == "assault") Increment("weapon_assault");
			if (fromSlot == "sniper") Increment("weapon_sniper");
			if (fromSlot == "melee") Increment("weapon_melee");
			// A kill by a consumable counts as an explosion whatever the weapon slot.
			if (fromSlot == "exotic" || consumable != null) Increment("weapon_explosion");
			if (unit is Special && !(unit is PiperMinion) && fromSlot == "melee") Increment("with_melee_special");
			if (character.GetComponent<Powerup>()) Increment("with_powerup");
			
			// A player kill of a unit with no dismembered parts resets the hands streak.
			if (unit.NumDismemberedParts == 0) OverkillHands = 0;
			
			killForHeadshot = killForDismember = true;
		}
	}
	private void OnEnemyHeadshot(Character character, Unit unit, Weapon weapon, Consumable consumable)
	{
		if (character is Player)
		{
			ScoreSoft(conf.softHead);
			Increment("headshot");
			OverkillHeadshots ++;
			killForHeadshot = false;
		}
	}

	private void OnEnemyDismemberment(Character character, Unit unit, Weapon weapon, Consumable consumable, bool isFatal)
	{
		if (character is Player)
		{
			if (isFatal)
			{
				ScoreSoft(conf.softDismember);
				Increment("dismemberment");
				OverkillDismembers ++;
				killForDismember = false;
			}
			// A dismemberment on a unit with no parts yet dismembered counts as a hand shot,
			// whether or not it is fatal.
			if (unit.NumDismemberedParts == 0)
			{
				Increment("shoot_hand");
				OverkillHands ++;
			}
		}
	}

	private void OnEnemyMutilated(Character character, Unit unit, Weapon weapon, Consumable consumable)
	{
		if (character is Player)
		{
			ScoreSoft(conf.softDismember);
			Increment("dismemberment");
			if (unit.NumDismemberedParts == 0)
			{
				Increment("shoot_hand");
			}
			OverkillDismembers ++;
			killForDismember = false;
		}
	}
}
