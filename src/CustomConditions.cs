/*
 * Evaluates condition strings such as "IsCharacterEnabled(Bob); CompareIsoDistanceBetween(Bob,
 * Ann, <, 3)" against the iso field. CheckCondition splits the string on semicolons and pulls a
 * function name and a comma-separated argument list out of each entry. It looks the name up in a
 * fixed table of handlers and calls that handler with the trimmed string arguments. Each handler
 * resolves objects by name through IsoFieldController.Instance, parses any numbers from the
 * arguments and returns a bool. A malformed entry, an unknown name or a missing object is logged
 * with the caller's fromInfo and counts as false.
 */
using Assets.Scripts.Lobby;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class CustomConditions {

    /// <summary>
    /// Signature that every handler in conditionFunctions must match. fromInfo is only passed
    /// through to error messages.
    /// </summary>
    private delegate bool CustomConditionFunction(string[] args, string fromInfo);

    // Regex to get functionName(i.e. CompareIsoDistanceBetween) from string "CompareIsoDistanceBetween(charA, charB, <, 3)"
    private static Regex funcNameRegex = new Regex(@"\w+");
    // Regex to get args(i.e. charA, charB, <, 3) from string "CompareIsoDistanceBetween(charA, charB, <, 3)"
    private static Regex argsValuesRegex = new Regex(@"\(([^)]*)\)");
    // Splitters
    private static readonly char[] funcSeparator = new char[] { ';' };
    private static readonly char[] argsSeparator = new char[] { ',' };
    /// <summary>
    /// Maps the name written in a condition string to its handler. Keys match exactly, case
    /// included, so a condition must spell the name as listed here.
    /// </summary>
    private static Dictionary<object, object> conditionFunctions = new Dictionary<object, object> {
        { "IsCharacterEnabled", new CustomConditionFunction(IsCharacterEnabled) },
        { "DoesCharacterHaveSavedAnimation", new CustomConditionFunction(DoesCharacterHaveSavedAnimation) },
        { "CompareIsoDistanceBetween", new CustomConditionFunction(CompareIsoDistanceBetween) }
    };

    /// <summary>
    /// With allMustBeTrue the entries act as AND and evaluation stops at the first false. Without
    /// it they act as OR and stop at the first true. A blank or whitespace-only string is true in
    /// either mode.
    /// </summary>
    public static bool CheckCondition(string conditionString, bool allMustBeTrue, string fromInfo) {
        conditionString = conditionString.Trim();
        if(string.IsNullOrEmpty(conditionString)) { return true; }
        // Empty pieces are dropped, so "A(x);;B(y);" yields two entries. A string made only of
        // semicolons yields none and is reported as an error.
        string[] conditionEntries = conditionString.Split(funcSeparator, StringSplitOptions.RemoveEmptyEntries);
        if(conditionEntries.Length == 0) {
            SendErrorLog("string.Split returned zero strings: " + conditionString, fromInfo);
            return false;
        }
        for(int i = 0; i < conditionEntries.Length; i++) {
            // Takes the first run of word characters, so leading spaces left after splitting on
            // ';' do not matter.
            Match funcNameMatch = funcNameRegex.Match(conditionEntries[i]);
            if(!funcNameMatch.Success) {
                SendErrorLog("Failed to get function name: " + conditionEntries[i], fromInfo);
                return false;
            }
            object func;
            if(!conditionFunctions.TryGetValue(funcNameMatch.Value, out func)) {
                SendErrorLog("Failed to get function by name: " + funcNameMatch.Value, fromInfo);
                return false;
            }
            var actualFunc = func as CustomConditionFunction;
            if(actualFunc == null) {
                SendErrorLog("Failed to cast object to CustomConditionFunction " + func, fromInfo);
                return false;
            }
            // Captures the text between the first '(' and the next ')'. An entry with no
            // parentheses fails here.
            Match argsMatch =  argsValuesRegex.Match(conditionEntries[i]);
            if(!argsMatch.Success || argsMatch.Groups.Count !=2) {
                SendErrorLog("Failed to get args " + conditionEntries[i], fromInfo);
                return false;
            }
            // Empty pieces are dropped before trimming. So "()" gives zero arguments, while "( )"
            // gives one empty argument; the handlers reject both through their count or empty-name
            // checks.
            string[] argStrings = argsMatch.Groups[1].Value.Split(argsSeparator, StringSplitOptions.RemoveEmptyEntries);
            for(int j = 0; j < argStrings.Length; j++) {
                argStrings[j] = argStrings[j].Trim();
            }
            bool result = actualFunc(argStrings, fromInfo);
            if(!result && allMustBeTrue) { return false; }
            if(result && !allMustBeTrue) { return true; }
        }
        // Reached only when no entry short-circuited: every entry was true in AND mode, or every
        // entry was false in OR mode.
        return allMustBeTrue ? true : false;
    }

    /// <summary>
    /// Returns true if IsoAlive IsCharacterEnabled is true.
    /// </summary>
    /// <param name="args">character name</param>
    public static bool IsCharacterEnabled(string[] args, string fromInfo) {
        if(args.Length != 1) {
            SendErrorLog("Wrong amount of args for IsCharacterEnabled " + args.Length, fromInfo);
            return false;
        }
        string charName = args[0];
        if(string.IsNullOrEmpty(charName)) {
            SendErrorLog("characterName is null or empty", fromInfo);
            return false;
        }
        // A field object that exists but is not an IsoAlive is reported the same way as a missing
        // one.
        IsoAlive isoAlive = IsoFieldController.Instance.GetIsoFieldObjectByName(args[0]) as IsoAlive;
        if(isoAlive == null) {
            SendErrorLog("Failed to get isoAlive: " + args[0], fromInfo);
            return false;
        }
        return isoAlive.IsCharacterEnabled;
    }

    /// <summary>
    /// Returns true is given ISoAlive has HaveSavedAnimation preoperty
    /// </summary>
    public static bool DoesCharacterHaveSavedAnimation(string[] args, string fromInfo) {
        if(args.Length != 1) {
            SendErrorLog("Wrong amount of args for IsCharacterEnabled " + args.Length, fromInfo);
            return false;
        }
        string charName = args[0];
        if(string.IsNullOrEmpty(charName)) {
            SendErrorLog("characterName is null or empty", fromInfo);
            return false;
        }
        // Requires the more specific AnimSaveableIsoAlive type. Any other field object makes the
        // condition false.
        AnimSaveableIsoAlive a = IsoFieldController.Instance.GetIsoFieldObjectByName(args[0]) as AnimSaveableIsoAlive;
        if(a == null) {
            SendErrorLog("Failed to get isoAlive: " + args[0], fromInfo);
            return false;
        }
        return a.HaveSavedAnimation;
    }

    /// <summary>
    /// Bypass function to determine what to do. 
    /// </summary>
    public static bool CompareIsoDistanceBetween(string[] args, string fromInfo) {
        // The argument count picks the form. (a, b, op, dist) compares two objects, and (a, x, y,
        // op, dist) compares an object with tile (x, y).
        if(args.Length == 4) {
            return IsoDistanceBetweenObjects(args, fromInfo);
        } else if(args.Length == 5) {
            return IsoDistanceBetweenObjectAndTile(args, fromInfo);
        }
        SendErrorLog("Bad amount arguments for CompareIsoDistanceBetween " + args.Length, fromInfo);
        return false;
    }

    /// <summary>
    /// Compares iso distance between given characters
    /// </summary>
    private static bool IsoDistanceBetweenObjects(string[] args, string fromInfo) {
        IsoFieldObject ifoA = IsoFieldController.Instance.GetIsoFieldObjectByName(args[0]);
        if (ifoA == null) {
            SendErrorLog("Failed to get field object " + args[0], fromInfo);
            return false;
        }
        Vector2 charAPos = ifoA.IsoPosition;
        IsoFieldObject ifoB = IsoFieldController.Instance.GetIsoFieldObjectByName(args[1]);
        if (ifoB == null) {
            SendErrorLog("Failed to get field object " + args[1], fromInfo);
            return false;
        }
        Vector2 charBPos = ifoB.IsoPosition;
        string comparisonOperator = args[2];
        float distance;
        // The limit is parsed only after both objects are found, so a missing object is reported
        // before a bad number.
        if (!float.TryParse(args[3], out distance)) {
            SendErrorLog("Failed to parse distance" + args[3], fromInfo);
            return false;
        }
        return CompareFloats(IsoDistanceBetween(charAPos, charBPos), distance, comparisonOperator, fromInfo);
    }

    private static bool IsoDistanceBetweenObjectAndTile(string[] args, string fromInfo) {
        IsoFieldObject ifoA = IsoFieldController.Instance.GetIsoFieldObjectByName(args[0]);
        if(ifoA == null) {
            SendErrorLog("Failed to get field object " + args[0], fromInfo);
            return false;
        }
        Vector2 charAPos = ifoA.IsoPosition;
        Vector2 charBPos;
        // Parses straight into the Vector2's fields. Both must parse before the struct is read.
        if(!float.TryParse(args[1], out charBPos.x)) {
            SendErrorLog("Failed to parse x coordinate " + args[1], fromInfo);
            return false;
        }
        if (!float.TryParse(args[2], out charBPos.y)) {
            SendErrorLog("Failed to parse y coordinate " + args[2], fromInfo);
            return false;
        }
        string comparisonOperator = args[3];
        float distance;
        if (!float.TryParse(args[4], out distance)) {
            SendErrorLog("Failed to parse distance" + args[4], fromInfo);
            return false;
        }
        return CompareFloats(IsoDistanceBetween(charAPos, charBPos), distance, comparisonOperator, fromInfo);
    }
    /// <summary>
    /// compare two floats, if result is correct true,otherwise false.
    /// </summary>
    private static bool CompareFloats(float f1, float f2, string comparisonOperator, string fromInfo) {
        // The operator must be one of these six exact strings; CheckCondition has already trimmed
        // surrounding spaces. Example: a distance of 6 with "<" and a limit of 3 returns false.
        switch (comparisonOperator) {
            case "==":
                return f1 == f2;
            case "!=":
                return f1 != f2;
            case "<":
                return f1 < f2;
            case "<=":
                return f1 <= f2;
            case ">":
                return f1 > f2;
            case ">=":
                return f1 >= f2;
            default:
                SendErrorLog("Unknown comparison operator " + comparisonOperator, fromInfo);
                return false;
        }
    }

    private static float IsoDistanceBetween(Vector2 pos1, Vector2 pos2) {
        // Grid distance as the sum of axis differences, e.g. (1, 1) to (4, 3) gives 3 + 2 = 5.
        return Mathf.Abs(pos1.x - pos2.x) + Mathf.Abs(pos1.y - pos2.y);
    }

    private static void SendErrorLog(string str, string fromInfo) {
        // Appends fromInfo so each error names the caller that supplied the condition.
        DebugConsole.Log(str + " " + fromInfo, LogType.Error, true);
    }
}
