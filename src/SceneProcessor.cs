/*
 * Holds the rule table for trimming scene objects. Each trimWhat entry is a name regex, optionally
 * narrowed by a GameObject predicate, given a random chance, or flagged with a link key. The names
 * are .NET regular expressions, so the C# strings double the backslashes that escape parentheses
 * and braces, as in the AI level entries. Shared predicates test an object's local scale, and
 * further fields give a name suffix, a folder name, a distance and the linker substrings that the
 * rules' summary refers to. Chance values in the list range from 25f to 70f.
 */
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using PositionInfo = UnityEngine.Component;

/// <summary>
/// Every member is static, so the class carries no per-instance state.
/// </summary>
public class SceneProcessor
{
    /// <summary>
    /// The public suffix is lowercase _trimmed while the private folder name below is capitalized
    /// _Trimmed, so the two strings differ in case.
    /// </summary>
    public const string trimPostfix = "_trimmed";
    private const string trimDirectory = "_Trimmed";
    private const float linkDistance = 1.5f;

    /// <summary>
    /// Uses the length of the local scale vector, not a single axis: a unit scale (1,1,1) gives
    /// about 1.73 and does not count as scaled up, while a uniform 1.2 gives about 2.08 and does.
    /// </summary>
    private static Predicate<GameObject> isScaledUp = obj => obj.transform.localScale.magnitude > 2.0f;
    /// <summary>
    /// Exact complement of isScaledUp; the list pairs the two on ^Monitor_Off, so by condition
    /// exactly one of those two entries applies to any matching object.
    /// </summary>
    private static Predicate<GameObject> notScaledUp = obj => !isScaledUp(obj);
    
    /// <summary>
    /// Keys for trimWhat dictionary:
    /// <name, regexp> - if any of GameObject with componentNames:`componentNames` has name that matches `name` regex then it will be removed
    /// <condition, Predicate<GameObject>> - matched if `condition` returns true 
    /// <chance, float> -  if chance is specified destructions are applied randomly with probability specifed.
    /// <link, string.Empty> - if link is specified it will be solved if there is a component which name matches pattern(or one of componentNames)
    ///                and there are linkerNameSubstring in it's siblings names.(to trim)
    /// </summary>
    private static List<Dictionary<string, object>> trimWhat = new List<Dictionary<string, object>> {
        new Dictionary<string, object> {{"name","^EyeCandy$"}},

        new Dictionary<string, object> {{"name","^Airbox"}},               
        new Dictionary<string, object> {{"name","^FX$"}},
        new Dictionary<string, object> {{"name","^FX_"}},

        //AI levels
        new Dictionary<string, object> {{"name","^b\\) \\{Type:GetItems\\}"}}, 
        new Dictionary<string, object> {{"name","^d\\) \\{Type:KillAll\\}"}}, 
        new Dictionary<string, object> {{"name","^f\\) \\{Type:Escort\\}"}}, 
        new Dictionary<string, object> {{"name","^h\\) \\{Type:Rescue\\}"}}, 
        
        new Dictionary<string, object> {{"name","^Lamp_Ceiling"}},
        new Dictionary<string, object> {{"name","^Lamp_"}},
        
        new Dictionary<string, object> {{"name","^Access_Panel_"}, {"link", string.Empty}}, 
        new Dictionary<string, object> {{"name","^Server_Panel"}},
 
        new Dictionary<string, object> {{"name","^Dead_Bodies$"}},
        new Dictionary<string, object> {{"name","^BloodSphash"}},
        new Dictionary<string, object> {{"name","^LightGlow"}},
        new Dictionary<string, object> {{"name","^Decal_"}},
        new Dictionary<string, object> {{"name","^Background_"}},
        
        new Dictionary<string, object> {{"name","^Roof_Aggregate"}},
        new Dictionary<string, object> {{"name","^Obj_Air_Conditioner"}},
        new Dictionary<string, object> {{"name","^Obj_Metal_Shield"}},
        new Dictionary<string, object> {{"name","^Obj_Plank"}},
        new Dictionary<string, object> {{"name","^Roof_Airbox"}},
        
        new Dictionary<string, object> {{"name","^Obj_.*_Shield_"}, {"chance", 40f}},    

        new Dictionary<string, object> {{"name","^Raven"}},

        new Dictionary<string, object> {{"name","^Body_Bag"}},
        new Dictionary<string, object> {{"name","^Obj_Carton"}},
        new Dictionary<string, object> {{"name","^zombie_.*_dead_"}},
        new Dictionary<string, object> {{"name","^Clone_Complex_Pipe"}},
        new Dictionary<string, object> {{"name","^Clone_Complex_Rail"}},
        new Dictionary<string, object> {{"name","^Clone_Complex_Lock"}},
        new Dictionary<string, object> {{"name","^Clone_Complex_Support"}},
        new Dictionary<string, object> {{"name","^Clone_Tube_Down_..$"}},
        new Dictionary<string, object> {{"name","^Clone_Tube_Top_..$"}},
        new Dictionary<string, object> {{"name","^Clone_Complex_Caps_Top"}},
        new Dictionary<string, object> {{"name","^Computer_Block"}, {"chance", 50f}},
        new Dictionary<string, object> {{"name","^Computer_Keyboard$"}, {"link", string.Empty}},
        new Dictionary<string, object> {{"name","^Shelves"}, {"chance", 40f}},
        new Dictionary<string, object> {{"name","^Monitor_Off"}, {"condition", notScaledUp}, {"chance",70f}},
        new Dictionary<string, object> {{"name","^Monitor_Off"}, {"condition", isScaledUp}},
        new Dictionary<string, object> {{"name","^Monitor_Off_Float"}, {"condition", notScaledUp}},
        new Dictionary<string, object> {{"name","^Monitor_Locked_Float$"}, {"link",string.Empty}},
        new Dictionary<string, object> {{"name","^Monitor_Research_._Float$"}, {"link",string.Empty}, {"condition", notScaledUp}},
        new Dictionary<string, object> {{"name","^Monitor_Research_.$"}, {"link",string.Empty}, {"chance",30f}},
        new Dictionary<string, object> {{"name","^Server_"}, {"link", string.Empty}, {"chance",25f}},
    };

    /// <summary>
    /// Holds the substrings GetItem and ActivateItem; per the trimWhat summary, an entry with a
    /// link key looks for such substrings in the names of a matched object's siblings.
    /// </summary>
    private static List<string> linkerNames = new List<string> { "GetItem", "ActivateItem" };
}
