/*
 * Builds a mission scenario from this object's child hierarchy, using markers in object names such
 * as [Task], [Action], [Trigger], [Init], [Group] and [Selector]. Init turns the hierarchy into a
 * graph of NodeInfo edges, picks one weighted random route through each branch point using
 * {Type:}, {Level..}, {Flag:} and {Weight:} name conditions, and destroys everything off that
 * route. It then thins nodes tagged {Tag:..} to a per-tag count and sums kill targets.
 * ProceedToNextTask walks the stored route, switching nodes on and off until it reaches the next
 * task. Task completion and character deaths lead to MissionCompleted or MissionFailed, which the
 * finished flag limits to one outcome until a revive clears it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Assets.Scripts.Common;
using UnityEngine;
using Random = System.Random;

public class Mission : MonoBehaviourAndLog
{
    /// <summary>
    /// Declaration order is relied on: IsUsualMission takes GetItems..Escort, IsStorylineMission
    /// takes Story1..TypeLast, and GetStorylineNumber subtracts Story1, so new story values must
    /// stay contiguous and SurvivalArena must stay outside that range.
    /// </summary>
    public enum Type
    {

        GetItems,
        KillAll,
        Rescue,
        Escort,

        SurvivalGates,

        Story1,
        Story2,
        Story3,
        Story4,
        Story5,

        Story6,
        Story7,
        Story8,
        Story9,
        Story10,

        Story11,
        Story12,
        Story13,
        Story14,
        Story15,

        Story16,
        Story17,
        Story18,
        Story19,
        Story20,

        Story21,
        Story22,
        Story23,
        Story24,
        Story25,

        SurvivalArena
    }

    /// <summary>
    /// Upper bound of the storyline range; adding a later story value needs this updated or the new
    /// value is not treated as storyline.
    /// </summary>
    public const Type TypeLast = Type.Story25;

    private enum FailureType
    {
        PlayerKilled,
        SurvivorKilled
    }

    public enum Difficulty
    {
        Normal,
        Hard,
    }

    [SerializeField]
    private Mission.Type missionType;
	/// <summary>
	/// When set, PickNextNode prefers branches containing this object, and ProceedToNextTask skips
	/// non-Init nodes until it reaches it.
	/// </summary>
	public GameObject startWith;
    [NonSerialized]
    public Difficulty difficulty;
    [NonSerialized]
    public int bonusesTotal;
    [NonSerialized]
    public int bonusesCollected;
    [NonSerialized]
    public float bonusExperiencePercent;
    [NonSerialized]
    public float bonusSoftCurrencyPercent;
    [NonSerialized]
    public int bonusHardCurrency;

    /// <summary>
    /// Adjacency of one graph node: previous holds incoming edges and next the possible successors;
    /// more than one next marks a branch point where PickNextNode must choose.
    /// </summary>
    public class NodeInfo
    {
        public List<GameObject> previous = new List<GameObject>();
        public List<GameObject> next = new List<GameObject>();
    }
    /// <summary>
    /// Graph filled by TreeProcessor in Init; every node and container seen in the walk has an
    /// entry.
    /// </summary>
    Dictionary<GameObject, NodeInfo> tree;

    /// <summary>
    /// First child met in the processor's walk; the route and the task walk both start here.
    /// </summary>
    GameObject firstNode;
	Task currentTask;
	string currentTaskId;
    bool finished;

    [NonSerialized]
    public int killQuantityLeft;

    MissionConfig config;

    /// <summary>
    /// startWith and every ancestor of it; a branch choice containing startWith is one of these
    /// objects.
    /// </summary>
    HashSet<GameObject> parentsOfStart = new HashSet<GameObject>();
    /// <summary>
    /// Ordered nodes of the chosen path, containers included, each before its own children;
    /// ProceedToNextTask advances by index in this list.
    /// </summary>
    List<GameObject> missionRoute = new List<GameObject>();

	/// <summary>
	/// Initialised with empty delegates so invoking them needs no null check when nothing
	/// subscribed.
	/// </summary>
	public Action<Task> OnTaskChanged = delegate(Task obj) { };
	public Action<Mission> OnCompleted = delegate { };
	public Action<Mission> OnFailed = delegate { };
 

    public static bool IsUsualMission(Type type)
    {
        return type >= Type.GetItems && type <= Type.Escort;
    }

    public static bool IsStorylineMission(Type type)
    {
        return type >= Type.Story1 && type <= Mission.TypeLast;
    } 

    public static bool IsSurvival(Type type)
    {
		return type == Type.SurvivalGates || type == Type.SurvivalArena;
    }

    public static bool IsSurvivalGates(Type type)
    {
        return type == Type.SurvivalGates;
    }

    public static bool IsSurvivalArena(Type type)
    {
        return type == Type.SurvivalArena;
    }

    public bool IsStorylineMission()
    {
        return IsStorylineMission(missionType);
    }

    public bool IsSurvival()
    {
        return IsSurvival(missionType);
    }

    public bool IsSurvivalGates()
    {
        return IsSurvivalGates(missionType);
    }

    public bool IsSurvivalArena()
    {
		return IsSurvivalArena(missionType);
    }

    public int GetStorylineNumber()
    {
        // Worked value: Story1 gives 1 and Story7 gives 7; for a non-storyline type it is not a
        // story number, e.g. GetItems gives 0 - 5 + 1 = -4.
        return missionType - Type.Story1 + 1;
    }

    public static bool IsHard(Difficulty difficulty)
    {
        return difficulty == Difficulty.Hard;
    }

    public bool IsHard()
    {
        return IsHard(difficulty);
    }

    public MissionConfig Config
    {
        get
        {
            return config;
        }
    }

    public static int GetEffectivePlayersLevel()
    {
        // The effective level is the storyline ticket, not PlayerData.Level, which the reward and
        // branch code use instead.
        return Singleton.PlayerData.StorylineTicket;
    }

    public static GameObject GetSpecialTarget()
    {
        // On SurvivalGates missions the gate is the target; without a mission, or on any other
        // type, the player is.
        if (Scene.Mission && Scene.Mission.IsSurvivalGates())
        {
            return Util.FindObjectOfType<Gate>().gameObject;
        }
        else
        {
            return Scene.Player.gameObject;
        }
    }



    /// <summary>
    /// Walks the mission hierarchy once, filling the NodeInfo graph and, alongside it, a Graphviz
    /// DOT description of the same edges. An instance holds one walk's state, so a second
    /// ProcessTree call would append another digraph and add every edge again.
    /// </summary>
    private class TreeProcessor
    {
        /// <summary>
        /// Counter behind GetId; the first id handed out is "1".
        /// </summary>
        private int nodeIdGen;
        private StringBuilder text = new StringBuilder();
        private Dictionary<GameObject, string> nodeIds = new Dictionary<GameObject, string>();
        private Dictionary<GameObject, NodeInfo> tree = new Dictionary<GameObject, NodeInfo>();
        /// <summary>
        /// Indent depth of the DOT text, raised inside each cluster.
        /// </summary>
        private int tabOffset;
        private GameObject firstNode;

        public TreeProcessor()
        {
        }

        public string GenerateGraph(GameObject root)
        {
            this.ProcessTree(root);
            return this.text.ToString();
        }

        public void GenerateTree(GameObject root, out Dictionary<GameObject, NodeInfo> tree_, out GameObject firstNode_)
        {
            ProcessTree(root);
            tree_ = this.tree;
            firstNode_ = this.firstNode;
        }

        public void ProcessTree(GameObject root)
        {
            // Opens the DOT graph with a default grey node style; the indent rises once so the
            // contents sit one tab in.
            this.text.Append("digraph Mission\n{\n\tnode [style=filled,color=lightgray]" + " " + ";\n");
            ++this.tabOffset;
            this.Process(root, null);
            this.text.Append("}\n");
        }

        private string GetId(GameObject node)
        {
            // An id is made on first request and reused afterwards, so an object keeps one id in
            // every node and edge line.
            if (!this.nodeIds.ContainsKey(node))
                this.nodeIds[node] = (++this.nodeIdGen).ToString();
            return this.nodeIds[node];
        }

        public string Tab(int shift)
        {
            return new string('\t', this.tabOffset + shift);
        }

        public string Tab()
        {
            return this.Tab(0);
        }

        /// <summary>
        /// Registers the node in the graph and writes its DOT line; Link indexes tree[from]
        /// directly, so a node must pass through here before edges start from it.
        /// </summary>
        public void Node(GameObject node)
        {
            if (!tree.ContainsKey(node))
            {
                tree[node] = new NodeInfo();
            } 

            // Colour by kind: tasks light-blue boxes, actions orange, triggers green, selectors
            // violet; a name matching several markers takes the first in this order.
            var style = (IsTask(node) ? "[color=lightblue,shape=box]" : IsAction(node) ? "[color=orange]" : IsTrigger(node) ? "[color=green]" : IsSelector(node) ? "[color=violet]" : String.Empty);

            this.text.Append(string.Format("{0}{1} [label=\"{2}\"]{3}" + " " + ";\n", new string('\t', this.tabOffset), this.GetId(node), (object) node.name, style != String.Empty ? " " + style : String.Empty));
        }

        public void Link(GameObject from, GameObject to)
        {
            // Each edge is kept in both directions, from.next and to.previous; the target gets an
            // entry on the fly if it has not been seen yet.
            tree[from].next.Add(to);

            if (!tree.ContainsKey(to))
            {
                tree[to] = new NodeInfo();
            }
            tree[to].previous.Add(from);

            this.text.Append(string.Format("{0}{1} -> {2}" + " " + ";\n", (object) this.Tab(), (object) this.GetId(from), (object) this.GetId(to)));
        }

        public void ClusterBegin(GameObject node)
        {
            // Graphviz draws a subgraph as a boxed cluster only when its name starts with
            // "cluster", hence the prefix before the node id.
            this.text.Append(string.Format("{0}subgraph cluster_{2}\n{0}{{{0}\t\n{1}label=\"{3}\";\n", (object) this.Tab(), (object) this.Tab(1), (object) this.GetId(node), (object) node.name));
            ++this.tabOffset;
        }

        public void ClusterEnd()
        {
            --this.tabOffset;
            this.text.Append(string.Format("{0}}}\n", (object) this.Tab()));
        }

        /// <summary>
        /// Leaves (task, trigger, action, init) link to nextNode, the node that follows them. A
        /// sequence container links to its first child, chains each child to its next sibling and
        /// the last child to its own nextNode. A selector links to every child and hands each one
        /// its own nextNode, so the branches rejoin. Example: Seq with tasks A, B and next X gives
        /// Seq→A, A→B, B→X; Sel with a, b and next X gives Sel→a, Sel→b, a→X, b→X.
        /// </summary>
        private void Process(GameObject node, GameObject nextNode)
        {
            if (Mission.IsTask(node) || Mission.IsTrigger(node) || Mission.IsAction(node) || Mission.IsInit(node))
            {
                if (nextNode != null)
                {
                    this.Link(node, nextNode);
                }
            }
            else
            {
                if (Mission.IsGroup(node))
                    this.ClusterBegin(node);
                List<GameObject> list = new List<GameObject>();
                foreach (Transform transform in node.transform)
                    list.Add(transform.gameObject);

                // Children are ordered by Util.CompareNatural on their names, so the naming
                // decides sequence order.
                list.Sort(delegate(GameObject a, GameObject b) { return Util.CompareNatural(a.name, b.name); });

                for (int index = 0; index < list.Count; ++index)
                {
                    GameObject node1 = list[index];
                    var nextNodeUpdated = index != list.Count - 1 ? list[index + 1] : null;

                    // The very first child met becomes the route start; it gets no edge from its
                    // parent, so the root is never linked into the route.
                    if (firstNode == null)
                    {
                        firstNode = node1;
                    }

                    var firstNodeCondition = (firstNode == node1);
                    this.Node(node1);
                    // A selector's children each continue to the selector's successor, not to
                    // their next sibling, which makes them alternatives rather than a sequence.
                    if (Mission.IsSelector(node))
                    {
                        this.Link(node, node1);
                        this.Process(node1, nextNode);
                    }
                    else
                    {
                        if (index == 0 && !firstNodeCondition)
                            this.Link(node, node1);
                        this.Process(node1, nextNodeUpdated != null ? nextNodeUpdated : nextNode);
                    }
                }
                if (Mission.IsGroup(node))
                    this.ClusterEnd();
                // An empty container links straight to its successor so the chain does not break
                // at it; containers with children reach the successor through their last
                // descendant instead.
                if (list.Count != 0 || !(nextNode != null))
                    return;
                this.Link(node, nextNode);
            }
        }
    }

	void Awake()
    {
        // All log output of this component goes to the "Mission.Base" channel.
        LogTo("Mission.Base");
    }

    public void Init()
    {
        // Deactivate all tasks/actions/nodes prior to init
		Util.DoForHierarchy(gameObject, false, delegate(GameObject n) {
			n.active = false;
			return true;
		});

        // Pick actual mission type
        var missionTypeFromMeta = Singleton.MetaMission.missionType;
        // Values below GetItems from the meta mission leave the serialized type in place.
        if (missionTypeFromMeta >= Type.GetItems)
        {
            missionType = missionTypeFromMeta;
        }

        // Pick actual difficulty level
        difficulty = Singleton.PlayerData.CurrentMissionDifficulty;

        // Generate the full tree for further customization
        TreeProcessor treeProcessor = new TreeProcessor();
        // A fresh processor per Init; tree and firstNode are replaced, not merged.
        treeProcessor.GenerateTree(gameObject, out tree, out firstNode);

        startWith = null;

        // Collects startWith and each ancestor by following Util.GetParent until it returns null;
        // PickNextNode and ProceedToNextTask use the set to steer toward startWith.
        if (startWith != null)
        {
            Queue<GameObject> q = new Queue<GameObject>();
            q.Enqueue(startWith);
            while (true)
            {
                if (q.Count == 0)
                {
                    break;
                }
                var item = q.Dequeue();
                parentsOfStart.Add(item);
                if (Util.GetParent(item) != null)
                {
                    q.Enqueue(Util.GetParent(item));
                }
            }
        }

        // Get mission route
        GameObject node = firstNode;
        // From firstNode, follow one chosen successor at a time until a node with no successors;
        // because selector branches rejoin, picking one child per selector yields a single linear
        // route.
        while (true)
        {
            missionRoute.Add(node);            
            var next = PickNextNode(node);
            if (next == null)
            {
                break;
            }
            node = next;
        };

        // Ancestors of route nodes are kept too, otherwise destroying off-route entries would
        // remove the containers that hold the route.
        var missionRouteFull = new HashSet<GameObject>(missionRoute);
        foreach (var item in missionRoute)
        {
            for (var parent = item; parent != null; parent = Util.GetParent(parent))
            {
                if (!missionRouteFull.Contains(parent))
                {
                    missionRouteFull.Add(parent);
                }
            }
        }

        foreach (var item in tree)
        {
            var node0 = item.Key;
            // The null check relies on Unity treating destroyed objects as null: a node whose
            // ancestor was destroyed earlier in this loop is already gone with it and is skipped.
            if (node0 != null && !missionRouteFull.Contains(node0))
            {
                DestroyImmediate(node0);
            }
        }


        // Under route nodes, objects named exactly AmmoBox or BonusBox, or starting with that name
        // and a space, get a tag suffix; e.g. "BonusBox (2)" becomes "BonusBox (2) {Tag:Bonus}",
        // while "BonusBox2" stays as it is and an already tagged name is not tagged twice.
        missionRoute.ForEach(delegate (GameObject node1)
        {
            Util.DoForHierarchy(
                node1,
                delegate (GameObject n)
                {
                    foreach (var item in CustomTags())
                    {
                        var tagName = item.Key;
                        var tag = "{Tag:" + item.Value + "}";
                        if (n.name.IndexOf(tag) >= 0)
                        {
                            continue;
                        }
                        else if (n.name == tagName || n.name.StartsWith(tagName + " "))
                        {
                            n.name = n.name + " " + tag;
                        }
                    }
                    return true;
                }
                );
        });


        // Select a single node of each type
        var tagsDict = new Dictionary<string, List<GameObject>>();
        missionRouteFull = new HashSet<GameObject>();
        foreach (var item in missionRoute)
        {
            // HashSet.Add returns false for an object already collected; with DoForHierarchy's
            // return value controlling descent, shared subtrees of nested route containers are not
            // walked again.
            Util.DoForHierarchy(item, n => missionRouteFull.Add(n));
        }
        foreach (var item in missionRouteFull)
        {
            if (item.name.Contains("{Tag:"))
            {
                // Takes the text between "{Tag:" and the next "}", e.g. "Crate {Tag:Bonus}
                // {Weight:2}" gives "Bonus".
                string tag = Util.Split(Util.Split(item.name, "{Tag:")[1], "}")[0];

                if (!tagsDict.ContainsKey(tag))
                {
                    tagsDict.Add(tag, new List<GameObject>());
                }
                tagsDict[tag].Add(item);
                log.Debug(item, "found unique node '{0}', name '{1}'", item.name,tag);
            }
        }
        var result = new Dictionary<string, List<GameObject>>();
        foreach (var r in tagsDict)
        {
            var tag = r.Key;
            var list = r.Value;
            var count = AmountForTag(tag, missionType, difficulty);
            var pickedList = new List<GameObject>();
            // Here {Weight:W} acts as an inverse: a node gets 1/W, so Weight:4 gives 0.25 against
            // 1 for an unweighted node, making larger weights less likely, unlike PickNextNode
            // where the weight is used as is.
            var dict = list.ToDictionary(
                obj => obj,
                obj =>
                {
                    float weight;
                    if (obj.name.Contains("{Weight:") && float.TryParse(Util.Split(Util.Split(obj.name, "{Weight:")[1], "}")[0], NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
                    {
                        return 1.0f / weight;
                    }
                    else
                    {
                        return 1.0f;
                    }
                }
            );
            // Draws without replacement; if a tag has fewer nodes than AmountForTag asks for, all
            // of them are kept.
            for (int i = 0; i < count; ++i)
            {
                if (dict.Count == 0)
                {
                    break;
                }
                var target = Util.RandomByWeights(dict);
                dict.Remove(target);
                pickedList.Add(target);
            }
            log.Info("from {0} unique nodes '{1}' picked {2}: {3}", list.Count, tag, pickedList.Count, Util.Implode(pickedList, " and ", k => "'" + k.name + "'"));
            result[tag] = new List<GameObject>(pickedList);

            // Unpicked tagged nodes are destroyed, and any route entries inside them are taken out
            // of missionRoute first so ProceedToNextTask never steps onto them.
            foreach (var item in list)
            {
                if (!pickedList.Contains(item))
                {
                    Util.DoForHierarchy(
                        item,
                        delegate (GameObject sub)
                        {
                            if (missionRoute.Contains(sub))
                            {
                                missionRoute.Remove(sub);
                            }
                            return true;
                        }
                    );
                    Destroy(item);
                }
            }
        }

        // No Bonus tag on the route leaves the total at 0.
        bonusesTotal = result.ContainsKey("Bonus") ? result["Bonus"].Count : 0;

        // Take into account storyline mission bonuses
        if (IsStorylineMission(missionType))
        {
            var storyLineData = Singleton.GameData.GetMissionStoryline(missionType);
            bonusHardCurrency += storyLineData.RewardHC;
        }

        config = this.gameObject.GetComponent<MissionConfig>();
        if (!config)
        {
            config = this.gameObject.AddComponent<MissionConfig>();
        }

        // Each MissionConfig the walk finds overwrites spawnStatics on the mission's own config,
        // so the last one in route order wins.
        missionRoute.ForEach(delegate (GameObject node1)
        {
            Util.DoForHierarchy(
            node1,
            false,
            delegate (GameObject n)
            {
                var cfg = n.GetComponent<MissionConfig>();
                if (cfg)
                {
                    config.spawnStatics = cfg.spawnStatics;
                }
                return false;
            }
            );
        });

		killQuantityLeft = 0;
        missionRoute.ForEach(delegate(GameObject node1)
        {
            Util.DoForHierarchy(
                node1,
                false,
                delegate (GameObject n)
                {
                    var killQuantity = n.GetComponent<KillQuantity>();
                    if (killQuantity)
                    {
                        // Kill counts are summed before any task runs, so killQuantityLeft starts
                        // with the whole route's total.
                        killQuantityLeft += killQuantity.PreCalcQuantity();
                    }
                    return false;
                }
            );
        });

		Singleton.GameEvents.OnMissionStarted(PlayerData.Instance.CurrentLocation);
        SoundManager.Play("Mission/mission_started");

        // A static counter, so it is reset here or it would keep counting from an earlier mission.
        ActivateItem.terminalNumber = 0;

        // The debug text is added on each Init call and reads currentTask when displayed, so it
        // follows task changes.
        Singleton.FpsCounter.debugInfo += delegate {
            return
				"mission: " + missionType.ToString () + ", difficulty: " + difficulty.ToString () + "\n"
				+ (currentTask ? "task: " + currentTaskId + " " + currentTask.DebugInfo () : "task: none");
        };

        // Starts the walk at firstNode, since currentTask is still empty here.
        ProceedToNextTask();
    }

    /// <summary>
    /// For every ScenarioWave under route tasks, actions and triggers, inactive ones included,
    /// queues common and special zombie factories in the spawner ahead of time; the two counters
    /// only feed this method's own tally.
    /// </summary>
    public void PreWarmSpawn()
    {
        var zombiesInitial = 0;
        var zombiesNamed = 0;
        foreach (var obj in missionRoute)
        {
            if (IsTask(obj) || IsAction(obj) || IsTrigger(obj)) {
                foreach (ScenarioWave wave in obj.GetComponentsInChildren<ScenarioWave>(true))
                {
                    // The factory is wrapped in a lambda so each queued entry calls
                    // CommonOrUncommonZombie when it is produced.
                    Scene.Spawner.AddToHell(() => Scene.Spawner.CommonOrUncommonZombie()(), wave.GetQuantity());
                    Scene.Spawner.AddToHell(() => Scene.Spawner.SpecialZombie(wave.specialType)(), wave.GetSpecialQuantity());

                    zombiesInitial += wave.GetQuantity();
                    zombiesNamed += wave.GetSpecialQuantity();
                    log.Debug(wave.gameObject, "added to hell from {0}: {1} zombies{2}",
                        TaskIdFromNode(wave.gameObject),
                        wave.GetQuantity(),
                        wave.specialType == Spawner.SpecialType.Any ? string.Empty :
                        string.Format(", {0} {1}", wave.GetSpecialQuantity(), wave.specialType.ToString().ToLower())
                    );
                }
            }
        }
    }

    /// <summary>
    /// No successors ends the route (null); one is taken directly; several are filtered by the
    /// conditions in braces in each child's name and picked by weight.
    /// </summary>
    private GameObject PickNextNode(GameObject node)
    {
		if (tree [node].next.Count == 0)
        {
            return null;
        }
        else if (tree[node].next.Count > 1)
        {
            Dictionary<GameObject, float> validNodes = new Dictionary<GameObject, float>();
            Dictionary<GameObject, float> otherNodes = new Dictionary<GameObject, float>();
			foreach (GameObject child in tree[node].next)
            {
                // A child without {Type:} suits only the usual types GetItems..Escort; survival
                // and storyline missions need an explicit matching {Type:}.
                bool matchesMissionType = Mission.IsUsualMission(missionType);
                bool meetsLevelRequirement = true;
                bool isOk = true;
                float weight = 1.0f;

                if (child.name.Contains("{Type:"))
                {
                    matchesMissionType = false;
                }

                // Any {Flag:} makes the child unsuitable unless one flag below is met; only
                // NewZombies with the quality setting on is recognised.
                if (child.name.Contains("{Flag:"))
                {
                    isOk = false;
                }

                string[] parts = Util.Split(child.name, "{", "}");
                // Text inside braces sits at the odd indices of the split, so an even number of
                // parts means unbalanced braces and the child is left out.
                if ((parts.Length) % 2 != 1)
                {
					log.Error(child, "unparsable: '{0}'", child.name);
                    continue;
                }

                bool hasConditions = false;
                // Conditions are read at indices 1, 3, 5…; e.g. "Branch {Type:Rescue} {Weight:2}"
                // yields "Type:Rescue" and "Weight:2".
                for (int idx = 1; parts.Length > 1 && idx < parts.Length; idx += 2)
                {
                    var condition = parts[idx];
                    if (Util.TryRemovePrefix(ref condition, "Type:"))
                    {
                        hasConditions = true;
                        Type conditionType;
                        try
                        {
                            conditionType = (Type)Enum.Parse(typeof(Type), condition);
                        }
                        catch (Exception)
                        {
							log.Error(child, "unknown type: '{0}'", condition);
                            // An unknown type name still counts as a condition but cannot match,
                            // so it alone does not make the child suit the mission.
                            continue;
                        }

                        if (conditionType == this.missionType)
                        {
                            matchesMissionType = true;
                        }
                    } 
                    else if (Util.TryRemovePrefix(ref condition, "Level"))
                    {
                        hasConditions = true;
                        int level;
                        string operation = null;
                        // Two-character operators are tried before their one-character prefixes,
                        // so "<=5" is not read as "<" with "=5".
                        foreach (string op in new string[] { "<=", ">=", "<", ">" })
                        {
                            if (Util.TryRemovePrefix(ref condition, op))
                            {
                                operation = op;
                                break;
                            }
                        }
                        if (operation == null)
                        {
							log.Error(child, "unknown operation: '{0}'", condition);
                        }
						else if (!int.TryParse(condition, out level))
                        {
							log.Error(child, "unparsable level: '{0}'", condition);
                        } 
                        else
                        { 
                            var lvl = Singleton.PlayerData.Level;
                            // Each test is the failing side of the operator; e.g. "{Level>=10}" at
                            // player level 7 fails because 7 < 10.
                            if (
                                (operation == "<=" && lvl > level) ||
                                (operation == ">=" && lvl < level) ||
                                (operation == "<"  && lvl >= level) ||
                                (operation == ">"  && lvl <= level))
                            {
                                meetsLevelRequirement = false;
                            }
                        }
                    }
                    else if (Util.TryRemovePrefix(ref condition, "Flag:"))
                    {
                        hasConditions = true;
                        if (condition == "NewZombies" && Singleton.Quality.NewZombies)
                        {
                            isOk = true;
                        }
                    }
                    else if (Util.TryRemovePrefix(ref condition, "Weight:"))
                    {
						// If parsing fails, TryParse sets weight to 0.
						if (!float.TryParse(condition,NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
                        {
							log.Error(child, "unparsable weight: '{0}'", condition);
                        }
                    }
                    else if (Util.TryRemovePrefix(ref condition, "Tag:"))
                    {
                        // Tags are for Init's per-tag pick, not branch choice, so they are neither
                        // a condition nor an error.
                        continue;
                    }
                    else
                    {
						log.Error(child, "unknown condition: '{0}'", condition);
                        continue;
                    }
                }

                var ok = matchesMissionType && meetsLevelRequirement && isOk;
                    
                if (ok)
                {
                    // Only Type, Level and Flag count as conditions; if any conditioned child
                    // suits, the unconditioned ones are dropped, and {Weight:} alone does not make
                    // a child conditioned.
                    if (hasConditions)
                    {
                        validNodes[child] = weight;
                    }
                    else
                    {
                        otherNodes[child] = weight;
                    }
                }

				log.Debug(child, "{0} '{1}' (weight {2})", ok ? "suits" : "avoiding", child.name, weight);
            }

            var selection = validNodes.Count > 0? validNodes : otherNodes;
            var selectionFiltered = new Dictionary<GameObject, float>(selection);
            // With startWith set, only suitable choices that contain it are kept.
            if (startWith != null)
            {
                foreach(var item in selection)
                {
                    if (!parentsOfStart.Contains(item.Key))
                    {
                        selectionFiltered.Remove(item.Key);
                    }
                }
            }
            if (selectionFiltered.Count > 0)
            {
                if (selection.Count != selectionFiltered.Count)
                {
                    log.Debug(node, "dropped {0} choices due to start-with", selection.Count - selectionFiltered.Count);
                }
                selection = selectionFiltered;
            } 
            else
            {
                // If no suitable choice contains startWith, any successor that does is taken at
                // weight 1, ignoring conditions; if none contains it, the earlier selection stays.
                selectionFiltered.Clear();
                foreach (var item in tree[node].next)
                {
                    if (parentsOfStart.Contains(item))
                    {
                        selectionFiltered.Add(item, 1.0f);
                    }
                }
                if (selectionFiltered.Count > 0)
                {
                    if (selection.Count != selectionFiltered.Count)
                    {
                        log.Debug(node, "dropped {0} choices due to start-with, while ignoring conditions", selection.Count - selectionFiltered.Count);
                    }
                    selection = selectionFiltered; 
                }
            }
            var nextNode = Util.RandomByWeights(selection);
            log.Debug(node, "picked randomly next '{0}' from {1} choices", nextNode.name, selection.Count);
            return nextNode;
        } 
        else
        {
            return tree[node].next[0];
        }
    }

    /// <summary>
    /// Leaves the current task, or starts at firstNode when there is none, and steps along
    /// missionRoute, activating containers, actions, triggers and init nodes on the way, until it
    /// activates a task; if the route ends first, currentTask becomes null.
    /// </summary>
    void ProceedToNextTask()
    {
        var node = currentTask ? currentTask.gameObject : null;

		while (true) {
			if (node == null) {
				node = firstNode;
			} else {

                // Before startWith is reached, only init nodes are switched on and off; other
                // nodes are passed over untouched.
                if (startWith == null || IsInit(node))
                {
                    DeactivateNode(node);
                }

                // Position comes from IndexOf; a node missing from the route gives -1, so the walk
                // would go on from missionRoute[0].
                var id = missionRoute.IndexOf(node) + 1;
                GameObject next = id < missionRoute.Count ? missionRoute[id] : null;

				if (next == null) {
					log.Debug(node, "leaving last node '{0}'", node);
					currentTask = null;
					return;
				} else {
					log.Info(next, "going from '{0}' to '{1}'", node.name, next.name);
					node = next;
				}
			}
            // Reaching startWith clears it, so from this node on every node is activated normally.
            if (startWith == node)
            {
                startWith = null;
                log.Info("starting mission with '{0}'", node.name);
            }
            if (startWith == null || IsInit(node))
            {
                ActivateNode(node);
                if (IsTask(node))
                {
                    log.Info(node, "current task is '{0}'", node.name);
                    break;
                }
            }
            else if (startWith != null)
            {
                log.Info(node, "skipping '{0}'", node.name);
            }
        }

        // currentTask still refers to the task just left here, so its flag decides the completion
        // sound; nothing plays on the first call.
        if (currentTask && currentTask.soundWhenCompleted)
        {
            SoundManager.Play(IsSurvival() ? "task_finished" : "Mission/task_changed", false);
        }

		// A node named [Task] is expected to carry a Task component; the id is built from its
		// hierarchy path.
		currentTask = node.GetComponent<Task>();
		currentTaskId = TaskIdFromNode(currentTask.gameObject);

		// Scene.Player may not be set yet, so the scene is searched as a fallback.
		var player = Scene.Player ?? Util.FindObjectOfType<Player>();
        if (player != null)
        {
            player.OnTaskChanged(currentTask);
        }

		OnTaskChanged(currentTask);
    }

    public Task GetCurrentTask()
    {
        return currentTask;
    }

	public float GetCurrentTaskProgress()
	{
        return currentTask ? currentTask.GetProgress() : -1.0f;
	}

    /// <summary>
    /// The node itself is switched on first; containers depend on this, as route order activates a
    /// parent before its children and a child stays inactive in the hierarchy under an inactive
    /// parent.
    /// </summary>
    private void ActivateNode(GameObject node)
    {
        node.active = true;
        if (IsAction(node) || IsTask(node) || IsTrigger(node) || IsInit(node))
        {
            Util.DoForHierarchy(node, false, delegate(GameObject subNode) {
                subNode.active = true;
                return true;
            });
            // Triggers are switched on with their subtree but do not get OnActivate broadcast.
            if (!IsTrigger(node))
            {
                node.BroadcastMessage("OnActivate");
            }
        }

        if (IsInit(node))
        {
            // Special logic in case of placing player under init node
            if (Util.FindChild(node, "Player"))
            {
                // A child named "Player" under an init node is moved to the scene root.
                Util.FindChild(node, "Player").transform.parent = null;
            }
            foreach (var surv in node.GetComponentsInChildren<Survivor>())
            {
                Singleton.Visual.ShowOutline(surv.gameObject, new Color(0.0f, 1.0f, 0.0f), 1);
            }
        }

        if (IsTask(node))
        {
            // SendMessage reaches only the task object's own components, unlike the OnActivate
            // broadcast to the whole subtree.
            node.SendMessage("OnStarted");
        }
    }

    private void DeactivateNode(GameObject node)
    {
        // OnFinished is sent before the task is switched off, so its components still receive it.
        if (IsTask(node))
        {
            node.SendMessage("OnFinished");
        }

        // Only tasks and actions are switched off; triggers, init nodes and containers stay active
        // once passed.
        if (IsTask(node) || IsAction(node))
        {
            node.active = false;
        }

        if (IsTask(node))
        {
            // Characters keep their state: once the walk is done they move up to the task's parent,
            // out of the switched off task. ActivateItem objects play Disappear instead of being
            // switched off. Neither has its subtree visited.
            List<GameObject> characters = new List<GameObject>();
            Util.DoForHierarchy(node, true, delegate (GameObject subNode) {
                if (subNode.GetComponent<Character>())
                {
                    characters.Add(subNode);
                    return false;
                }
                if (subNode.GetComponent<ActivateItem>())
                {
                    subNode.GetComponent<ActivateItem>().Disappear();
                    return false;
                }
                else
                {
                    subNode.active = false;
                    return true;
                }
            });
            foreach (GameObject character in characters)
                character.transform.parent = node.transform.parent;
        }

    }

    /// <summary>
    /// Joins the part of each name before its first ")" from the task up to, not including, the
    /// Mission object; e.g. "2) Wave [Group]" holding "3) Kill [Task]" gives "2-3".
    /// </summary>
    private string TaskIdFromNode(GameObject task)
    {
        string result = string.Empty;
        for (var node = task; node != null && !node.GetComponent<Mission>(); node = Util.GetParent(node))
        {
            result = Util.Split(node.name, ")")[0] + (node == task ? string.Empty : "-") + result;
        }
        return result;
    }

	private void OnTaskCompleted()
    {
        log.Info(currentTask, "task '{0}' completed", currentTask.name);
        // A null currentTask after advancing means the route ran out, which is the completion
        // signal.
        ProceedToNextTask();
        if (currentTask == null)
        {
            MissionCompleted();
        }
    }

    private void OnCharacterDead(GameObject character)
    {
        // Outlines are removed for non-Human characters only.
        if (!character.GetComponent<Human>())
        {
            Singleton.Visual.HideOutline(character);
        }
        if (character.GetComponent<Player>())
        {
            MissionFailed(GameEvents.MissionFailure.PlayerKilled);
        }
        else if (character.GetComponent<Human>() && ShouldResurrect(character))
        {
            MissionFailed(GameEvents.MissionFailure.SurvivorKilled);
        }
    }

    public void ReportAction(WaitForAction.Type type)
    {
		ReportAction(type, string.Empty);
    }

	public void ReportAction(WaitForAction.Type type, string argument)
	{
		// Reports with no current task, such as after the route ended, are dropped.
		if (currentTask != null)
		{
			currentTask.ReportAction(type, argument);
		}
	}

    public int ExperienceBase()
    {
        // Special-hunt rewards apply while the special hunt is not yet received and the current
        // mission index is the shop's special hunt mission.
        var isSpecialHunt = !Singleton.PlayerData.IsSpecialHuntReceived && PlayerData.Instance.CurrentMissionIndex == Singleton.ShopData.SpecialHunt.missionIndex;
        return ExperienceBase(missionType, Scene.Mission.difficulty, isSpecialHunt);
    }

    public static int ExperienceBase(Type missionType, Difficulty difficulty, bool isSpecialHunt)
    {
        return Singleton.GameData.GetRewardXP(Singleton.PlayerData.Level, missionType, difficulty, isSpecialHunt);
    }

    public int SoftCurrencyBase()
    {
        var isSpecialHunt = !Singleton.PlayerData.IsSpecialHuntReceived && PlayerData.Instance.CurrentMissionIndex == Singleton.ShopData.SpecialHunt.missionIndex;
        return SoftCurrencyBase(Scene.Mission.missionType, Scene.Mission.difficulty, isSpecialHunt);
    }
    public static int SoftCurrencyBase(Type missionType, Difficulty difficulty, bool isSpecialHunt)
    {
        return Singleton.GameData.GetRewardSC(Singleton.PlayerData.Level, missionType, difficulty, isSpecialHunt);
    }

	/// <summary>
	/// False for evil humans and for bots in the survival arena; true for every other character.
	/// </summary>
	public bool ShouldResurrect(GameObject character)
    {
        return (
            (character.GetComponent<Human>() && character.GetComponent<Human>().isEvil) ||
            (character.GetComponent<Bot>() && this.IsSurvivalArena())
        ) ? false : true;
    }

    /// <summary>
    /// Node kinds come only from markers in names, and a name may hold several markers.
    /// </summary>
    public static bool IsGroup(GameObject node)
    {
        return node.name.Contains("[Group]");
    }

    public static bool IsSelector(GameObject node)
    {
        return node.name.Contains("[Selector]");
    }

    public static bool IsTask(GameObject node)
    {
        return node.name.Contains("[Task]");
    }

    public static bool IsAction(GameObject node)
    {
        return node.name.Contains("[Action]");
    }

    public static bool IsTrigger(GameObject node)
    {
        return node.name.Contains("[Trigger]");
    }

    public static bool IsInit(GameObject node)
    {
        return node.name.Contains("[Init]");
    }


    void MissionCompleted()
    {
        // The finished flag makes completion run once, and blocks a later failure until OnRevived
        // clears it.
        if (finished) return;
        finished = true;

        if (this.missionType == Mission.Type.KillAll)
        {
            PlayerData.Instance.ProgressGoal(Goal.Type.CompleteKillAllMissions);
        }
        else if (this.missionType == Mission.Type.Escort)
        {
            PlayerData.Instance.ProgressGoal(Goal.Type.EscortSurvivors);
        }
        SoundManager.Play("Mission/mission_completed");

        if (IsSurvival())
        {
            Singleton.PlayerData.ProgressGoal(Goal.Type.PlayEndlessMode);
        }
        if (missionType == Mission.Type.KillAll)
        {
            var missionTime = (int)(Singleton.PlayerData.PlayingTime - Singleton.PlayerData.PlayerStatistics.MissionStartTime);
            // Thresholds are in seconds: a 150 s run meets both goals, a 200 s run only the
            // four-minute one.
            if (missionTime <= 3 * 60)
            {
                Singleton.PlayerData.ProgressGoal(Goal.Type.CompleteKillAllIn3Min);
            }
            if (missionTime <= 4 * 60)
            {
                Singleton.PlayerData.ProgressGoal(Goal.Type.CompleteKillAllIn4Min);
            }
        } 

        Singleton.GameEvents.OnMissionCompleted(PlayerData.Instance.CurrentLocation);
        if (bonusesTotal == bonusesCollected) {
            GameAnalytics.LogAllBonusCratesFound(this.missionType, Singleton.PlayerData.CurrentMissionIndex, Singleton.PlayerData.Level);
        }

        if (IsSurvivalArena())
        {
            // The arena score is read from the ArenaWaves component below the mission object.
            Singleton.PlayerData.PlayerStatistics.MissionStatistics.SurvivalArenaBestScore = GetComponentInChildren<ArenaWaves>().scoreTotal;
			ArenaMissionReward rewards = new ArenaMissionReward(GetComponentInChildren<ArenaWaves>());
			rewards.GiveRewards();
			Singleton.UI.PopupManager.ShowArenaRevivePopup(rewards);
        }
        else
        {
            BasicMissionReward rewards = new BasicMissionReward();
            rewards.GiveRewards();
            Singleton.UI.PopupManager.ShowMissionCompletePopup(rewards);
        }

        OnCompleted(this);
    }

    void MissionFailed(GameEvents.MissionFailure failureType)
    {
        // Shares the finished guard with MissionCompleted, so only the first outcome takes effect.
        if (finished) return;
        finished = true;


        SoundManager.Play("Mission/mission_failed");

        if (IsSurvival())
        {
            Singleton.PlayerData.ProgressGoal(Goal.Type.PlayEndlessMode);
        }

        if (IsSurvivalArena())
        {
            Singleton.PlayerData.PlayerStatistics.MissionStatistics.SurvivalArenaBestScore = GetComponentInChildren<ArenaWaves>().scoreTotal;
        }

        Singleton.GameEvents.OnMissionFailed(PlayerData.Instance.CurrentLocation, failureType, this.missionType);

        // Survival rewards are only shown here; they are granted in OnRevived when the player
        // declines to revive.
        if (IsSurvivalGates())
        {
            SurvivalGatesMissionReward rewards = new SurvivalGatesMissionReward();
            Singleton.UI.PopupManager.ShowSurvivalModeFailPopup(rewards);
        }
        else if (IsSurvivalArena())
        {
            ArenaMissionReward rewards = new ArenaMissionReward(GetComponentInChildren<ArenaWaves>());
            Singleton.UI.PopupManager.ShowArenaRevivePopup(rewards);
        }
        else
        {
            BasicMissionReward rewards = new BasicMissionReward();
            Singleton.UI.PopupManager.ShowMissionFailPopup(failureType, rewards);
        }
    }

    public void ExitMission()
    {
        Singleton.Game.GoToCityMap();
    }

    /// <summary>
    /// A revive clears finished so the mission can end again later, and restores every human to
    /// full health; declining raises OnFailed, grants the survival rewards and returns to the city
    /// map.
    /// </summary>
    public void OnRevived(bool revived, bool consumablePurchased)
    {
        if (revived)
        {
            this.finished = false;
            if (Singleton.PlayerData.HasMission(Singleton.PlayerData.CurrentLocation))
            {
                var missionIndex = Singleton.PlayerData.GetMission(Singleton.PlayerData.CurrentLocation);
                var missionType = Singleton.GameData.Missions[missionIndex].Type;
                GameAnalytics.LogReviveUsed(missionType, Singleton.PlayerData.Level, consumablePurchased);
            }
            if (IsSurvivalArena())
            {
                GetComponentInChildren<ArenaWaves>().OnRevived();
            }
            foreach (var human in Scene.Humans)
            {
                human.Health = human.healthTotal;
            }
        }
        else
        {
            OnFailed(this);

            if (Scene.Mission.IsSurvivalGates())
            {
                var rewards = new SurvivalGatesMissionReward();
                rewards.GiveRewards();
            }
            if (Scene.Mission.IsSurvivalArena())
            {
                var rewards = new ArenaMissionReward(GetComponentInChildren<ArenaWaves>());
                rewards.GiveRewards();
            }

            Singleton.Game.GoToCityMap();
        }
    }

    /// <summary>
    /// Maps an object name to the tag Init appends to it; a new dictionary is built on each call.
    /// </summary>
    static private Dictionary<string, string> CustomTags()
    {
        return new Dictionary<string, string>
        {
            {"AmmoBox", "Ammo"},
            {"BonusBox", "Bonus"}
        };
    }

    /// <summary>
    /// Count of tagged nodes kept per tag: Special follows the player's wave data; Ammo is 2 only
    /// on normal non-storyline missions, else 0, so all ammo nodes go; Bonus is 1 on Story2, 2 on
    /// other stories, 2 on hard and 1 on normal otherwise; any other tag keeps one node.
    /// </summary>
    static public int AmountForTag(string tag, Type type, Difficulty difficulty)
    {
		if (tag == "Special")
        {
			return Singleton.GameData.GetCurrentPlayerLevelWaveData().Specials;
        }
        else if (tag == "Ammo")
        {
			return IsStorylineMission(type) ? 0 : IsHard(difficulty) ? 0 : 2;
        }
        else if (tag == "Bonus")
        {
			return IsStorylineMission(type) ? type == Mission.Type.Story2 ? 1 : 2 : IsHard(difficulty) ? 2 : 1;
        } 
        else
        {
            return 1;
        }
    }
}
