/*
 * Static helpers for a Unity game: screen-rect and vector conversions, random picks and chance
 * rolls, scene-hierarchy searches, reflection-based field assignment from strings, navmesh path
 * queries, and string tools including a natural-order comparer. Three pieces of static state are
 * shared: a name-to-object cache used by Find, a parent-and-name cache used by QuickFindChild, and
 * rarelyMap, which holds the last time each throttled action fired, used by DoRarely. ClearCaches
 * empties all three. A cached object that has since been destroyed is dropped on its next lookup.
 * The unseeded random helpers draw from UnityEngine.Random's global state, and many overloads just
 * forward to a fuller version with default arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Zenmetor.AssetBundles;
using Zenmetor.UnityBuildSystem;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public static class Util {
  /// <summary>
  /// Center and size are percentages of the parent rect, and the result is the top-left corner plus
  /// size. Example: center (50,50), size (20,10) in parent (0,0,1000,500) gives x =
  /// 1000*(50-10)/100 = 400, y = 500*(50-5)/100 = 225, width 200, height 50.
  /// </summary>
  public static Rect Area(float centerX, float centerY, float sizeX, float sizeY, Rect parent) {
    return new Rect(
      parent.x + parent.width * (centerX - sizeX / 2) / 100f,
      parent.y + parent.height * (centerY - sizeY / 2) / 100f,
      parent.width * sizeX / 100f,
      parent.height * sizeY / 100f);
  }
  public static Rect Area(float centerX, float centerY, float sizeX, float sizeY) {
    // Uses the whole screen, in pixels, as the parent rect.
    return Area(centerX, centerY, sizeX, sizeY, new Rect(0, 0, Screen.width, Screen.height));
  }

  public static void LabelInEditor(Vector3 position, string text) {
  }

  public static float ZeroInfinityToZeroOne(float x) {
    // Maps 0..infinity onto 0..1 with diminishing growth: x=1 gives 0.5, x=3 gives 0.75, x=9 gives
    // 0.9.
    return 1 - 1 / (x + 1);
  }

  public static Vector3 XyzToXz0(Vector3 vector) {
    // The world z moves into the y slot and the height (y) is dropped, so ground-plane coordinates
    // can be used as 2D screen-style coordinates.
    return new Vector3(vector.x, vector.z, 0);
  }

  public static Vector2 XyzToXz(this Vector3 vector) {
    return new Vector2(vector.x, vector.z);
  }

  public static Vector3 ZeroY(Vector3 vector) {
    var newVector = vector;
    newVector.y = 0;
    return newVector;
  }

  public static Quaternion OnlyY(Quaternion rotation) {
    // Keeps only the heading around the vertical axis and discards pitch and roll.
    return Quaternion.Euler(0f, rotation.eulerAngles.y, 0f);
  }

  public static int RoundToIntProb(float number) {
    // Rounds up with a probability equal to the fractional part, so the average result tracks the
    // input. Example: 2.3 gives 2 plus 1 with roughly a 30% chance. For -1.25 the floor is -2 and
    // the fraction is 0.75, so the result is -1 about 75% of the time.
    return Mathf.FloorToInt(number) + (Chance(100f * (number - Mathf.FloorToInt(number))) ? 1 : 0);
  }

  /// <summary>
  /// The component magnitudes come from sums of the diagonal. Max(0, ...) keeps rounding error from
  /// feeding a negative value into Sqrt. The upper-left 3x3 is expected to be a pure rotation,
  /// because scale would change the diagonal sums.
  /// </summary>
  public static Quaternion MatrixToQuaternion(Matrix4x4 m) {
    var q = new Quaternion();
    q.w = Mathf.Sqrt(Mathf.Max(0, 1 + m[0, 0] + m[1, 1] + m[2, 2])) / 2;
    q.x = Mathf.Sqrt(Mathf.Max(0, 1 + m[0, 0] - m[1, 1] - m[2, 2])) / 2;
    q.y = Mathf.Sqrt(Mathf.Max(0, 1 - m[0, 0] + m[1, 1] - m[2, 2])) / 2;
    q.z = Mathf.Sqrt(Mathf.Max(0, 1 - m[0, 0] - m[1, 1] + m[2, 2])) / 2;
    // w stays non-negative. x, y and z take their signs from the antisymmetric off-diagonal
    // differences. Mathf.Sign returns 1 for zero, so a zero difference leaves the component
    // positive.
    q.x *= Mathf.Sign(q.x * (m[2, 1] - m[1, 2]));
    q.y *= Mathf.Sign(q.y * (m[0, 2] - m[2, 0]));
    q.z *= Mathf.Sign(q.z * (m[1, 0] - m[0, 1]));
    return q;
  }

  public static bool InRange<T>(this T n, T a, T b) where T : IComparable {
    // Excludes both bounds, while InSegment below includes both. For example, 5.InRange(0,5) is
    // false but 5.InSegment(0,5) is true.
    return n.CompareTo(a) > 0 && n.CompareTo(b) < 0;
  }

  public static bool InSegment<T>(this T n, T a, T b) where T : IComparable {
    return n.CompareTo(a) >= 0 && !(n.CompareTo(b) > 0);
  }
  
  public static float FractionInInterval(float value, float a, float b) {
    // Gives the relative position of value between a and b, clamped to 0..1. Example: value 15 in
    // 10..20 gives 0.5; 25 gives 1 and 5 gives 0.
    return Mathf.Clamp01((value - a) / (b - a));
  }

  public static bool IsFibonacci(int n) {
    // Uses the perfect-square test: n is a Fibonacci number when 5n²+4 or 5n²-4 is a perfect
    // square. For n=8, 5*64+4 = 324 = 18², so 8 passes.
    var t1 = Mathf.Sqrt(5 * n * n + 4);
    var t2 = Mathf.Sqrt(5 * n * n - 4);
    return Mathf.Round(t1) == t1 || Mathf.Round(t2) == t2;
  }

  /// <summary>
  /// Memo of Fibonacci values shared by every call. It is created lazily and only grows, up to the
  /// largest index requested so far.
  /// </summary>
  static List<int> numbers = null;
  public static int FibonacciNumber(int number) {
    if (numbers == null)
      numbers = new List<int> { 0, 1 };
    // Extends the memo up to the requested index. For FibonacciNumber(5) the list becomes
    // 0,1,1,2,3,5 and index 5 returns 5.
    if (number >= numbers.Count) {
      for (int i = numbers.Count; i <= number; i++) {
        numbers.Add(numbers[i - 2] + numbers[i - 1]);
      }
    }
    return numbers[number];
  }

  public static bool AnyObstacles(Vector3 from, Vector3 to) {
    var delta = to - from;
    // Passing the segment length as the ray distance keeps hits beyond the target from counting.
    // Only colliders on the obstacle layer mask are tested.
    return Physics.Raycast(from, delta, delta.magnitude, Const.LayerMaskObstacles);
  }

  public static bool AnyObstaclesSphere(Vector3 from, Vector3 to, float radius) {
    var delta = to - from;
    // Same test as AnyObstacles, but the segment is thickened by radius, so gaps narrower than the
    // sphere also count as blocked.
    return Physics.SphereCast(new Ray(from, delta), radius, delta.magnitude, Const.LayerMaskObstacles);
  }

  public static bool AnyNavObstacles(Vector3 from, Vector3 to) {
    NavMeshHit hit;
    // hit.hit is set when a navmesh boundary lies between the two points.
    NavMesh.Raycast(from, to, out hit, NavMesh.AllAreas);
    return hit.hit;
  }

  public static void ExplosionDealsDamage(
    float damageInCenter,
    float damageOnBorder,
    float damageRandomness,
    Vector3 center,
    float radius,
    Character source,
    Consumable consumable,
    float impulse,
    Func<Character, bool> charFilter
  ) {
    // Only characters that the filter accepts are damaged; a null filter accepts every character.
    foreach (var character in Scene.Nearby<Character>(center, radius)) {
      if (charFilter != null && !charFilter(character))
        continue;

      // Measures horizontal distance to the character's surface rather than its center, so a large
      // character is hit harder. This value can go negative when the character overlaps the
      // center, and the clamp on the next line then treats it as zero.
      var distanceToCenter = (Util.ZeroY(character.Center() - center).magnitude - character.Radius());
      var interpolation = Mathf.Clamp(distanceToCenter / radius, 0f, 1f);
      // Damage falls off linearly from center to border. Example: radius 10, center damage 100,
      // border damage 20, and a character of radius 1 whose center is 6 away gives distance 5,
      // interpolation 0.5 and damage 60, before randomness is applied.
      var damage = (1 - interpolation) * damageInCenter + interpolation * damageOnBorder;
      damage = ApplyRandomness(damage, damageRandomness);
      // The push direction uses the full 3D offset from the explosion center, unlike the flattened
      // distance used for damage.
      character.OnDamage(new ExplosionInfo(
        damage,
        DamageInfo.Type.Explosion,
        source,
        impulse * ((character.Center() - center).normalized),
        80f,
        50f,
        100f,
        center,
        radius,
        consumable
      ), interpolation * radius / 20);
    }
  }


  /// <summary>
  /// Copies the sequence into an array on every call. An empty sequence makes Random.Range(0, 0)
  /// return 0, so the indexing throws.
  /// </summary>
  public static T RandomFrom<T>(this IEnumerable<T> array) {
    return RandomFrom(array.ToArray());
  }

  public static T RandomFrom<T>(params T[] array) {
    // The integer Random.Range excludes its upper bound, so every index is equally likely.
    return array[Random.Range(0, array.Length)];
  }

  public static T RandomFrom<T>(int seed, params T[] array) {
    // Deterministic pick with no randomness: seed 7 over three items selects index 1.
    return array[seed % array.Length];
  }

  /// <summary>
  /// Dictionaries have no index, so this walks the enumeration to the randomly chosen position,
  /// which takes linear time.
  /// </summary>
  public static KeyValuePair<K, T> RandomFromDictionary<K, T>(Dictionary<K, T> dictionary) {
    var idx = Random.Range(0, dictionary.Count);
    var j = 0;
    foreach (var pair in dictionary) {
      if (j++ == idx) {
        return pair;
      }
    }
    // Reached only for an empty dictionary, where the loop body never runs.
    return dictionary.GetEnumerator().Current;
  }

  public static K RandomKeyFromDictionary<K, T>(Dictionary<K, T> dictionary) {
    return RandomFromDictionary(dictionary).Key;
  }

  public static T RandomValueFromDictionary<K, T>(Dictionary<K, T> dictionary) {
    return RandomFromDictionary(dictionary).Value;
  }


  /// <summary>
  /// Each key's chance is proportional to its weight. Example: weights A=1 and B=3 give a sum of 4.
  /// A draw of 2.5 drops to 1.5 after A and to -1.5 after B, so B is returned; B wins about 75% of
  /// the time.
  /// </summary>
  public static T RandomByWeights<T>(Dictionary<T, float> dictionary) {
    float summ = 0.0f;
    foreach (var pair in dictionary) {
      summ = summ + pair.Value;
    }

    var rand = Random.Range(0f, summ);
    foreach (var pair in dictionary) {
      rand -= pair.Value;
      // Using <= makes a draw of exactly 0 select the first key, and makes an all-zero weight
      // table return its first key. default(T) is returned only when no key passes this test, as
      // with an empty dictionary.
      if (rand <= 0) {
        return pair.Key;
      }
    }
    return default(T);
  }

  /// <summary>
  /// Fisher–Yates shuffle running from the end. Each step swaps the last still-unfixed slot (i-1)
  /// with a random slot in [0, i), so every permutation is equally likely. The list is changed in
  /// place.
  /// </summary>
  public static void Shuffle<T>(this List<T> array) {
    for (int i = array.Count; i > 1; i--) {
      int randomSwap = UnityEngine.Random.Range(0, i);
      T swap = array[randomSwap];
      array[randomSwap] = array[i - 1];
      array[i - 1] = swap;
    }
  }

  public static List<T> Shuffled<T>(this List<T> array) {
    // Shuffles a copy and leaves the caller's list untouched.
    var shuffled = new List<T>(array);
    shuffled.Shuffle();
    return shuffled;
  }

  public static bool Chance(float percent) {
    // Percent is on a 0..100 scale. Because the draw tops out at 99.9, a percent of 100 always
    // succeeds, and 0 never does.
    return Random.Range(0f, 99.9f) < percent;
  }

  public static bool Chance(float percent, int seed) {
    // Deterministic variant that uses the last two decimal digits of the seed: seed 237 with
    // percent 40 compares 37 < 40 and succeeds.
    return seed % 100 < percent;
  }

  public static bool ChancePerTime(float percent, object obj, string name, float recheckDelay) {
    // Short-circuit means the chance is rolled only when the DoRarely window has opened. DoRarely
    // restarts its timer whether or not the roll succeeds.
    return DoRarely(obj, name, recheckDelay) && Chance(percent);
  }

  public static Vector3 InCircle(float angle) {
    // The angle is in radians, as Mathf.Cos and Mathf.Sin take, and the point lies on the unit
    // circle in the XZ plane.
    return new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
  }

  public static Vector3 RandomInCircle() {
    return InCircle(Random.Range(0f, 360f));
  }

  public static float ApplyRandomness(float number, float randomness) {
    // Spreads the value uniformly by ±randomness as a fraction: 100 with randomness 0.2 lands
    // between 80 and 120.
    return number * (1f + Random.Range(-1f, 1f) * randomness);
  }

  public static float Range(float a, float b) {
    return Random.Range(a, b);
  }

  public static void ModifyValues(GameObject obj, List<FieldModification> modifiers) {
    modifiers.ForEach(m => ModifyValue(obj, m.component, m.field, m.value));
  }

  public static void ModifyValuesOld(GameObject obj, Dictionary<string, Dictionary<string, string>> modifiers) {
    foreach (var pair in modifiers) {
      var componentName = pair.Key;
      var fieldsAndValues = pair.Value;
      foreach (var pair2 in fieldsAndValues) {
        var fieldName = pair2.Key;
        var fieldValue = pair2.Value;
        ModifyValue(obj, componentName, fieldName, fieldValue);
      }
    }
  }

  /// <summary>
  /// The component is looked up by its type name, and only a public instance field can be found
  /// with GetField. A missing component or field makes this a silent no-op.
  /// </summary>
  public static void ModifyValue(GameObject obj, string component, string field, string value) {
    var component_ = obj.GetComponent(component);
    if (!component_) {
      return;
    }
    var fieldInfo = component_.GetType().GetField(field);
    if (fieldInfo == null) {
      return;
    }
    // An empty string is turned into "0" for int and float fields so the conversion succeeds. An
    // empty string for other field types goes to the conversion unchanged.
    if (value == string.Empty) {
      if (fieldInfo.FieldType == typeof(int) || fieldInfo.FieldType == typeof(float)) {
        value = "0";
      }
    }
    // Convert.ChangeType parses with the current culture. Any conversion or assignment failure is
    // swallowed and the field keeps its old value.
    try {
      fieldInfo.SetValue(component_, Convert.ChangeType(value, fieldInfo.FieldType));
    } catch (Exception) {
    }
  }

  /// <summary>
  /// Applies a table of component name to (field name to value). Unlike ModifyValue, an unknown
  /// field or a failed conversion returns from the whole method, so the remaining fields and
  /// components are left unchanged.
  /// </summary>
  public static void ModifyValues(this GameObject obj, Dictionary<string, Dictionary<string, string>> modifiers) {
    foreach (var pair in modifiers) {
      var componentName = pair.Key;
      var component = obj.GetComponent(componentName);
      // A missing component is skipped, and the remaining components are still processed.
      if (!component) {
        continue;
      }

      var fieldAndValues = new Dictionary<string, string>(pair.Value);
      Type type = component.GetType();
      foreach (var pair2 in fieldAndValues) {
        var fieldName = pair2.Key;
        var fieldValue = pair2.Value;
        var fieldInfo = type.GetField(fieldName);
        if (fieldInfo == null) {
          return;
        }
        if (fieldValue == string.Empty) {
          if (fieldInfo.FieldType == typeof(int) || fieldInfo.FieldType == typeof(float)) {
            fieldValue = "0";
          }
        }
        try {
          fieldInfo.SetValue(component, Convert.ChangeType(fieldValue, fieldInfo.FieldType));
        } catch (Exception) {
          return;
        }
      }
    }
  }

  /// <summary>
  /// The parent itself is checked first. Otherwise the first name match in the order
  /// GetComponentsInChildren returns is used, and findInactive controls whether disabled objects
  /// are searched.
  /// </summary>
  public static Transform FindTransform(Transform parent, string name, bool findInactive) {
    if (parent.name == name)
      return parent;
    var components = parent.GetComponentsInChildren<Transform>(findInactive);
    foreach (var transform in components) {
      if (transform.name == name)
        return transform;
    }
    return null;
  }

  public static GameObject FindObject(GameObject parent, string name) {
    if (null == parent)
      return null;

    // Searches inactive descendants too, unlike the two-argument FindTransform.
    var t = FindTransform(parent.transform, name, true);

    if (null == t)
      return null;

    return t.gameObject;
  }

  /// <summary>
  /// Depth-first search by tag that stops at the first match. Child indexing also visits inactive
  /// children.
  /// </summary>
  public static GameObject FindObjectWithTagInHierarchy(GameObject obj, string tagName) {
    if (obj.tag == tagName)
      return obj;

    GameObject found = null;
    var numChildren = obj.transform.GetChildCount();
    for (int i = 0; i < numChildren; i++) {
      found = FindObjectWithTagInHierarchy(obj.transform.GetChild(i).gameObject, tagName);
      if (found)
        break;
    }
    return found;
  }

  public static Transform FindTransform(Transform parent, string name) {
    return FindTransform(parent, name, false);
  }

  public static TComponent FindComponent<TComponent>(Transform parent, string name, bool findInactive) where TComponent : Component {
    var transform = FindTransform(parent, name, findInactive);
    return transform != null ? transform.GetComponent<TComponent>() : null;
  }

  public static TComponent FindComponent<TComponent>(Transform parent, string name) where TComponent : Component {
    return FindComponent<TComponent>(parent, name, false);
  }

  public static GameObject CreateGameObject(string resourceName) {
    return CreateGameObject(resourceName, false);
  }

  /// <summary>
  /// The bundles flag selects the asset source. The result is null when loading fails or the asset
  /// is not a GameObject; otherwise a fresh instance is returned.
  /// </summary>
  public static GameObject CreateGameObject(string resourceName, bool bundles) {
    GameObject go;
    if (bundles) {
      go = AssetBundles.Load(resourceName) as GameObject;
    } else {
      go = Resources.Load(resourceName) as GameObject;
    }
    return go ? Object.Instantiate(go) as GameObject : null;
  }

  public static GameObject CreateGameObject(string fileName, string path) {
    // Builds the bundle asset path: path "Prefabs" and file "Tree" become "Prefabs/Tree.prefab".
    return CreateGameObject(path + "/" + fileName + ".prefab", true);
  }

  public static Texture2D CreateTexture(Color color) {
    // A single-pixel texture for filling areas with a solid color. Apply uploads the pixel change,
    // and DontSave keeps the texture out of scene saving.
    var texture = new Texture2D(1, 1);
    texture.SetPixel(0, 0, color);
    texture.Apply();
    texture.hideFlags = HideFlags.DontSave;
    return texture;
  }

  public static string GetFileNameWithBuildTag(string fileName) {
    // Inserts the build tag before the extension and drops any directory: "cfg/data.json" becomes
    // "data_<tag>.json".
    return string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(fileName), BuildInfo.buildTag, Path.GetExtension(fileName));
  }

  /// <summary>
  /// Tries the build-tagged copy in the temporary cache first. Any exception from that read falls
  /// back to the asset bundle copy, and null is returned when the bundle has no asset at that path.
  /// </summary>
  public static byte[] LoadConfigFile(string path) {
    byte[] bytes = null;
    try {
      bytes = StorageManager.ReadFromLocation(Path.Combine(StorageManager.TemporaryCachePath, Util.GetFileNameWithBuildTag(Path.GetFileName(path))));
    } catch (Exception) {
      var loaded = AssetBundles.Load(path);
      if (loaded == null) {
        return null;
      }
      var txt = loaded as TextAsset;
      bytes = txt.bytes;
    }
    return bytes;
  }

  /// <summary>
  /// Name-to-object cache used by Find and emptied by ResetFind and ClearCaches.
  /// </summary>
  static Dictionary<string, GameObject> gameObjects = new Dictionary<string, GameObject>();
  public static void ResetFind() {
    gameObjects.Clear();
  }
  public static GameObject Find(string name) {
    GameObject result;
    // On a miss, GameObject.Find is called, and only successful lookups are cached, so a missing
    // name is searched again on every call.
    if (!gameObjects.TryGetValue(name, out result)) {
      var obj = GameObject.Find(name);
      if (!obj)
        return null;
      gameObjects[name] = obj;
      return obj;
    } else if (!result) {
      gameObjects.Remove(name);
      return null;
    }
    return result;
  }

  public static GameObject FindChild(this GameObject parent, string name) {
    var child = parent.transform.FindChild(name);
    return child ? child.gameObject : null;
  }

  public static GameObject FindChild(this MonoBehaviour behaviour, string name) {
    return FindChild(behaviour.gameObject, name);
  }

  public static GameObject GetParent(this GameObject obj) {
    var parent = obj.transform.parent;
    return parent ? parent.gameObject : null;
  }

  public static void SetParent(this GameObject obj, GameObject newParent) {
    obj.transform.parent = newParent ? newParent.transform : null;
  }

  public static TComponent FindComponentUpwards<TComponent>(this GameObject obj) where TComponent : Component {
    // Starts with obj itself and climbs through each ancestor up to the root.
    for (var go = obj; go != null; go = go.GetParent()) {
      var c = go.GetComponent<TComponent>();
      if (c != null) {
        return c;
      }
    }
    return null;
  }

  public static TComponent FindComponentInParents<TComponent>(this GameObject obj) where TComponent : Component {
    // Skips obj itself. For a root object GetParent gives null, so the loop in
    // FindComponentUpwards exits at once and null is returned.
    return GetParent(obj).FindComponentUpwards<TComponent>();
  }

  /// <summary>
  /// Cache keyed by (parent, name) for QuickFindChild. It follows the same rules as the Find cache:
  /// only hits are stored and destroyed entries are dropped on lookup.
  /// </summary>
  static Dictionary<KeyValuePair<GameObject, string>, GameObject> gameObjectChildren = new Dictionary<KeyValuePair<GameObject, string>, GameObject>();
  public static void ResetFindChild() {
    gameObjectChildren.Clear();
  }
  public static GameObject QuickFindChild(this GameObject parent, string name) {
    GameObject result;
    var key = new KeyValuePair<GameObject, string>(parent, name);
    if (!gameObjectChildren.TryGetValue(key, out result)) {
      var obj = parent.FindChild(name);
      if (!obj)
        return null;
      gameObjectChildren[key] = obj;
      return obj;
    } else if (!result) {
      gameObjectChildren.Remove(key);
      return null;
    }
    return result;
  }
  public static GameObject QuickFindChild(this MonoBehaviour behaviour, string name) {
    return QuickFindChild(behaviour.gameObject, name);
  }

  /// <summary>
  /// The action's return value steers the walk: true descends into that child's subtree and false
  /// prunes it. The root's own return value is ignored, and doForRoot=false skips the root but
  /// still visits its children.
  /// </summary>
  public static void DoForHierarchy(GameObject root, bool doForRoot, Func<GameObject, bool> action) {
    if (doForRoot)
      action(root);
    foreach (Transform t in root.transform) {
      if (action(t.gameObject))
        DoForHierarchy(t.gameObject, false, action);
    }
  }

  public static void DoForHierarchy(GameObject root, Func<GameObject, bool> action) {
    DoForHierarchy(root, true, action);
  }

  /// <summary>
  /// A match prunes its own subtree, but sibling branches keep being visited, so child ends up
  /// holding the last match visited in traversal order. The root is never tested.
  /// </summary>
  public static GameObject FindCustomChild(this GameObject root, Func<GameObject, bool> checkNode) {
    GameObject child = null;
    DoForHierarchy(root, false, node => {
      if (checkNode(node)) {
        child = node;
        return false;
      }
      return true;
    });
    return child;
  }
  public static GameObject FindCustomChild(this MonoBehaviour behaviour, Func<GameObject, bool> checkNode) {
    return FindCustomChild(behaviour.gameObject, checkNode);
  }
  
  /// <summary>
  /// Every match is collected, but nothing below a match is searched, so nested matches are not
  /// included.
  /// </summary>
  public static List<GameObject> FindCustomChildren(this GameObject root, Func<GameObject, bool> checkNode) {
    List<GameObject> children = new List<GameObject>();
    DoForHierarchy(root, false, node => {
      if (checkNode(node)) {
        children.Add(node);
        return false;
      }
      return true;
    });
    return children;
  }
  public static List<GameObject> FindCustomChildren(this MonoBehaviour behaviour, Func<GameObject, bool> checkNode) {
    return FindCustomChildren(behaviour.gameObject, checkNode);
  }

  public static GameObject FindChildWithComponent<T>(this GameObject root) where T : Component {
    return FindCustomChild(root, node => node.GetComponent<T>() != null);
  }
  public static GameObject FindChildWithComponent<T>(this MonoBehaviour behaviour) where T : Component {
    return FindChildWithComponent<T>(behaviour.gameObject);
  }

  public static GameObject FindChildInHierarchy(this GameObject obj, string name) {
    return FindCustomChild(obj, node => node.name == name);
  }
  public static GameObject FindChildInHierarchy(this MonoBehaviour behaviour, string name) {
    return FindChildInHierarchy(behaviour.gameObject, name);
  }

  public static GameObject FindOrCreate(string name) {
    return FindOrCreate(null, name);
  }
  public static GameObject FindOrCreate(GameObject parent, string name) {
    // A leading '/' is trimmed for child lookup and for the new object's name, but Find receives
    // the name unchanged. With a parent, even a found object is re-parented under it.
    var obj = parent ? parent.FindChild(name.TrimStart('/')) : Find(name);
    if (!obj) {
      obj = new GameObject(name.TrimStart('/'));
    }
    if (parent != null) {
      obj.transform.parent = parent.transform;
    }
    return obj;
  }

  /// <summary>
  /// "Enemy(Clone)" becomes "Enemy"; a name without the suffix is left unchanged.
  /// </summary>
  public static GameObject RemoveClonePostfix(this GameObject obj) {
    var name = obj.name;
    var result = TryRemovePostfix(ref name, "(Clone)");
    obj.name = name;
    return obj;
  }

  public static void SetGameObjectVisible(GameObject obj, bool visible) {
    SetGameObjectVisible(obj, visible, new HashSet<string>());
  }
  public static void SetGameObjectVisible(GameObject obj, bool visible, HashSet<string> ignores) {
    // A node whose name is in ignores is pruned together with its whole subtree, so its renderers
    // keep their current state.
    DoForHierarchy(obj, node => {
      if (ignores.Contains(node.name))
        return false;
      if (node.renderer != null) {
        node.renderer.enabled = visible;
      }
      return true;
    });
  }

  public static void MarkAllChildrenAsClone(GameObject go) {
    // Includes the root, but only active objects, because GetComponentsInChildren skips inactive
    // ones by default. The check prevents a second "(Clone)" from being added.
    var renderers = go.GetComponentsInChildren<Transform>();
    foreach (var rend in renderers) {
      if (!rend.gameObject.name.EndsWith("(Clone)")) {
        rend.gameObject.name += "(Clone)";
      }
    }
  }

  /// <summary>
  /// Climbs from the child toward the base, adding each name in front, and excludes the base's
  /// name. Example: with C under A under B and base B, the path is "A/C". A base that is not an
  /// ancestor gives false and an empty path, and child equal to base gives true with an empty path.
  /// </summary>
  public static bool GetPathForObjectInHierarchy(GameObject childGO, GameObject baseGO, ref string path) {
    var result = false;
    path = string.Empty;
    for (var hTransform = childGO.transform; hTransform != null; hTransform = hTransform.parent) {
      if (hTransform == baseGO.transform) {
        result = true;
        break;
      }
      if (path.Length == 0) {
        path = hTransform.name;
      } else {
        path = hTransform.name + "/" + path;
      }
    }
    if (!result)
      path = string.Empty;
    return result;
  }

  public static T FindObjectOfType<T>() where T : UnityEngine.Component {
    return Object.FindObjectOfType(typeof(T)) as T;
  }

  public static T[] FindObjectsOfType<T>() where T : UnityEngine.Component {
    return Object.FindObjectsOfType(typeof(T)) as T[];
  }

  public static bool DoRarelyReal(
    object obj,
    string name,
    float minDelay
  ) {
    return DoRarely(obj, name, minDelay, true);
  }

  public static bool DoRarely(
    object obj,
    string name,
    float minDelay = 1.0f
  ) {
    return DoRarely(obj, name, minDelay, false);
  }

  /// <summary>
  /// Throttles an action per (object, name) key. The first call for a key returns true and records
  /// the time. Later calls return true, and restart the timer, only once minDelay times a
  /// per-object jitter has passed.
  /// </summary>
  public static bool DoRarely(
    object obj,
    string name,
    float minDelay,
    bool useRealTime
  ) {
    Dictionary<string, float> dictionary;
    if (!rarelyMap.TryGetValue(obj, out dictionary)) {
      dictionary = new Dictionary<string, float>();
      rarelyMap.Add(obj, dictionary);
    }

    // Real time keeps the throttle running when game time is scaled or paused.
    float time = useRealTime ? TimeControl.RealTime : Time.time;

    float lastTime;
    if (!dictionary.TryGetValue(name, out lastTime)) {
      dictionary.Add(name, time);
      return true;
    }

    // The jitter factor lies between 0.9 and 1.1, depending on the object's hash, so objects
    // sharing a delay drift apart. Example: a hash remainder of 498 gives about 1.05, so minDelay
    // 2 needs about 2.1 s.
    var offset = 1f + 0.1f * (((obj != null ? obj.GetHashCode() : 0) % 997) / 997f);
    if (time - lastTime >= minDelay * offset) {
      dictionary[name] = time;
      return true;
    }
    return false;
  }

  public static void DoRarelyReset(object obj, string name) {
    // Removing the record makes the next DoRarely call for that key return true immediately.
    if (rarelyMap.ContainsKey(obj) && rarelyMap[obj].ContainsKey(name)) {
      rarelyMap[obj].Remove(name);
    }
  }

  /// <summary>
  /// Any exception from string.Format, such as "{1}" with only one argument, produces the
  /// placeholder text instead of propagating.
  /// </summary>
  public static string SafeFormat(string format, params object[] args) {
    string result;
    try {
      result = string.Format(format, args);
    } catch {
      result = "INVALID FORMAT";
    }
    return result;
  }


  public static bool TryRemovePrefix(ref string str, string prefix) {
    if (!str.StartsWith(prefix)) {
      return false;
    }
    str = str.Substring(prefix.Length);
    return true;
  }

  public static void RemovePrefix(ref string str, string prefix) {
    var a = TryRemovePrefix(ref str, prefix);
  }


  public static bool TryRemovePostfix(ref string str, string postfix) {
    if (!str.EndsWith(postfix)) {
      return false;
    }
    str = str.Substring(0, str.Length - postfix.Length);
    return true;
  }

  public static void RemovePostfix(ref string str, string postfix) {
    var a = TryRemovePostfix(ref str, postfix);
  }

  public class NaturalComparer : IComparer<string> {
    public int Compare(string a, string b) {
      return CompareNatural(a, b);
    }
  }

  /// <summary>
  /// Compares strings run by run. Text runs are compared case-insensitively with the invariant
  /// culture. Digit runs are compared by numeric value, so "file2" sorts before "file10". A
  /// difference in leading zeros is remembered in dif and decides only when everything else ties.
  /// </summary>
  public static int CompareNatural(string strA, string strB) {
    int iA, iB, dif = 0;
    for (iA = 0, iB = 0; iA < strA.Length && iB < strB.Length; ) {
      bool isDigitA = IsDigit(strA[iA]);
      bool isDigitB = IsDigit(strB[iB]);
      if (isDigitA != isDigitB) {
        // If the strings differ in kind at their very first character, a plain invariant
        // case-insensitive comparison decides. A mismatch later in the strings sorts the digit
        // side first.
        if (iA == 0 && iB == 0) {
          return string.Compare(strA, strB, System.StringComparison.InvariantCultureIgnoreCase);
        }
        return isDigitA ? -1 : 1;
      }
      if (!isDigitA && !isDigitB) {
        // Extends each side to the end of its non-digit run, then compares the two runs.
        int jA = iA + 1, jB = iB + 1;

        while (jA < strA.Length && !IsDigit(strA[jA])) jA++;
        while (jB < strB.Length && !IsDigit(strB[jB])) jB++;

        int c = string.Compare(strA.Substring(iA, jA - iA), strB.Substring(iB, jB - iB), System.StringComparison.InvariantCultureIgnoreCase);
        if (c != 0)
          return c;
        iA = jA;
        iB = jB;
      } else {
        // Skips leading zeros. Each flag turns true once a nonzero digit is reached, and stays
        // false for a run made only of zeros.
        bool startWithZeroA = false, startWithZeroB = false;
        do {
          if (strA[iA] != '0') {
            startWithZeroA = true;
          } else {
            iA++;
          }
        } while (!startWithZeroA && iA < strA.Length && IsDigit(strA[iA]));
        do {
          if (strB[iB] != '0') {
            startWithZeroB = true;
          } else {
            iB++;
          }
        } while (!startWithZeroB && iB < strB.Length && IsDigit(strB[iB]));

        // A run of only zeros (value 0) sorts before a run containing a nonzero digit.
        if (startWithZeroA != startWithZeroB) {
          return startWithZeroA ? 1 : -1;
        } else if (startWithZeroA && startWithZeroB) {
          // Steps through both significant-digit runs together, remembering the first differing
          // digit. For "2" vs "10", the first digits 2 and 1 give digitDif=1.
          int digitDif = 0;
          while (iA < strA.Length && iB < strB.Length &&
            IsDigit(strA[iA]) && IsDigit(strB[iB])) {
            if (strA[iA] != strB[iB] && digitDif == 0) {
              digitDif = strA[iA] < strB[iB] ? -1 : 1;
            }
            iA++;
            iB++;
          }
          isDigitA = iA < strA.Length && IsDigit(strA[iA]);
          isDigitB = iB < strB.Length && IsDigit(strB[iB]);
          // The longer run is the bigger number and wins over digitDif. For "2" vs "10", B still
          // has its '0', so the result is -1 and "file2" sorts first.
          if (isDigitA != isDigitB) {
            return isDigitA ? 1 : -1;
          }
          if (digitDif != 0) {
            return digitDif;
          }
        }

        // Records only the first leading-zero difference, with the side that consumed more
        // characters sorting first: "a01" vs "a1" leaves iA=3 and iB=2, so "a01" would come first
        // if nothing else differs.
        if (iA != iB && dif == 0) {
          dif = iA > iB ? -1 : 1;
        }
      }
    }
    // When one string still has characters left, it sorts after the other: "a1" < "a1b".
    if (iA < strA.Length || iB < strB.Length) {
      return iA < strA.Length ? 1 : -1;
    } else if (dif != 0) {
      return dif;
    }
    return 0;
  }

  public static bool IsDigit(char c) {
    return c >= '0' && c <= '9';
  }

  public static string[] Split(this string str, params string[] dividers) {
    // Keeps empty entries, so "a::b" split on ":" gives "a", "", "b".
    return str.Split(dividers, StringSplitOptions.None);
  }

  /// <summary>
  /// The divider goes only between elements, and an empty sequence gives an empty string.
  /// </summary>
  public static string Implode<T>(this IEnumerable<T> array, string divider, Func<T, string> elemToString) {
    var result = string.Empty;
    var first = true;
    foreach (var it in array) {
      if (!first) {
        result += divider;
      } else {
        first = false;
      }
      result += elemToString(it);      
    }
    return result;
  }

  /// <summary>
  /// Input formats: "N:a/b/c" picks N entries from the slash list; a digits-only string "3" gives
  /// three "any" entries; an empty string gives an empty list; any other string picks one entry. A
  /// non-numeric N makes int.Parse throw.
  /// </summary>
  public static List<string> MakeChoice(string input) {
    int numberToChoose = 1;
    string objectsList = input;
    var tokens = Split(input, ":");
    if (tokens.Length >= 2) {
      numberToChoose = int.Parse(tokens[0]);
      objectsList = tokens[1];
    } else if (input.All(c => IsDigit(c))) {
      return Enumerable.Range(0, input != string.Empty ? int.Parse(input) : 0).Select(n => "any").ToList();
    }

    // Duplicate options collapse into one through the set.
    var splitted = Split(objectsList, "/").ToHashSet();
    var result = new List<string>();
    for (int i = 0; i < numberToChoose; i++) {
      var chosen = Util.RandomFrom<string>(splitted);
      // An option is removed once it is chosen only when the remaining picks still fit in the
      // pool. Picks are distinct when N is at most the pool size. For "4:a/b/c" the first pick
      // stays in the pool and may repeat.
      if (numberToChoose - i <= splitted.Count) {
        splitted.Remove(chosen);
      }
      result.Add(chosen);
    }
    return result;
  }

  public static void ClearCaches() {
    ResetFindChild();
    ResetFind();
    rarelyMap.Clear();
  }

  /// <summary>
  /// Maps an object to (action name to last fire time). Entries are removed only by DoRarelyReset
  /// or ClearCaches, so key objects stay referenced until then.
  /// </summary>
  public static Dictionary<object, Dictionary<string, float>> rarelyMap = new Dictionary<object, Dictionary<string, float>>();
  public static T GetFirst<T>(IEnumerable<T> container) {
    var enumerator = container.GetEnumerator();
    enumerator.MoveNext();
    return enumerator.Current;
  }

  public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source) {
    return new HashSet<T>(source);
  }

  /// <summary>
  /// Returns the offset vector from the nearest point on segment AB to the point; its magnitude is
  /// the distance. projectionInSegment is true only when that nearest point lies strictly inside
  /// the segment.
  /// </summary>
  public static Vector3 DistanceToSegment(Vector3 point, Vector3 pA, Vector3 pB, out bool projectionInSegment) {
    var diff = pB - pA;
    var dif = point - pA;

    // t0 is the projection scaled by the squared segment length. t0 <= 0 means the point projects
    // before A, and t0 >= the squared length means it projects past B.
    var t0 = Vector3.Dot(diff, dif);
    var sqrtDif = Vector3.Dot(diff, diff);

    projectionInSegment = false;
    if (t0 <= 0f) {
      return point - pA;
    }
    if (sqrtDif <= t0) {
      return point - pB;
    }
    projectionInSegment = true;
    // Example: A=(0,0,0), B=(10,0,0), point=(4,3,0) gives t0=40, squared length 100, t=0.4,
    // projection (4,0,0) and result (0,3,0).
    var t = t0 / sqrtDif;
    var proj = pA + diff * t; 
    return point - proj;
  }

  public static void Invert(ref bool b) {
    b = !b;
  }

  public static bool SamplePosition(ref Vector3 position) {
    NavMeshHit hit;
    // Snaps to the nearest navmesh point within 5 units. position is changed only on success.
    NavMesh.SamplePosition(position, out hit, 5f, NavMesh.AllAreas);
    if (!hit.hit)
      return false;
    position = hit.position;
    return true;
  }

  public static bool FindPath(Vector3 from, Vector3 to, out NavMeshPath path) {
    return FindPath(from, to, out path, false, true);
  }

  /// <summary>
  /// First tries the exact points. On failure it snaps the destination and retries, then the start.
  /// Each point is snapped at most once, so there are at most three attempts, and a failed snap
  /// ends the search with false.
  /// </summary>
  public static bool FindPath(Vector3 from, Vector3 to, out NavMeshPath path, bool sampleFrom, bool sampleTo) {
    path = new NavMeshPath();
    while (true) {
      var res = NavMesh.CalculatePath(from, to, NavMesh.AllAreas, path);
      if (res) {
        return true;
      }
      if (sampleTo) {
        sampleTo = false;
        if (!SamplePosition(ref to))
          return false;
      } else if (sampleFrom) {
        sampleFrom = false;
        if (!SamplePosition(ref from)) {
          return false;
        }
      } else {
        return false;
      }
    }
  }

  /// <summary>
  /// Returns -1 as a sentinel when no path is found, with the destination snapped as in the
  /// two-flag FindPath defaults.
  /// </summary>
  public static float CalcNavDistance(Vector3 from, Vector3 to) {
    NavMeshPath path;
    if (!FindPath(from, to, out path))
      return -1f;
    return PathHelper.GetPathLength(path);
  }

  public static void RotateToCamera(this Transform transform) {
    // Billboard alignment: the transform faces the same way as the main camera rather than toward
    // the camera's position.
    transform.forward = Scene.MainCamera.transform.forward;
  }

  public static string BuildTag() {
    return BuildInfo.buildTag;
  }

  public static string IsoTime() {
    // Local time with the UTC offset in "+hh:mm" form. The invariant culture keeps digits and
    // separators fixed.
    return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
  }

  public static Color ColorFromHex(string hex) {
    // Reads two hex digits per channel: "#FF8000" gives red 1, green 128/255 ≈ 0.502, blue 0.
    // Alpha is always 1, and characters after the first six are ignored.
    hex = hex.TrimStart('#');
    return new Color(Convert.ToInt32(hex.Substring(0, 2), 16) / 255f, Convert.ToInt32(hex.Substring(2, 2), 16) / 255f, Convert.ToInt32(hex.Substring(4, 2), 16) / 255f, 1);
  }
}
