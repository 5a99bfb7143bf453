/*
 * Describes which focus group a player uses for levels, products, quests and quest stars, plus the
 * number of available levels and an adaptivity version. It can be parsed from JSON with either
 * capitalised or camel-case key suffixes, written back to JSON, and compared by value. Every
 * constructor and parser reads CustomBuildSettings.Instance for the default level count, so the
 * settings asset must be loadable whenever these objects are created.
 */
using UnityEngine;
using Assets.modules.utils.Json;
using System;

namespace FocusGroups
{
    [Serializable]
    public class FocusGroupInfo
    {
        public int levelsFocusGroup;
        public int productsFocusGroup;
        public int questsFocusGroup;
        public int questStarsFocusGroup;
        public int adaptivityVersion;
        
        /// <summary>
        /// Skipped by serialization that honours NonSerialized, yet ToJson writes it as lastLevel,
        /// and equality and hashing include it.
        /// </summary>
        [NonSerialized]
        public int levelsAvailable;

        /// <summary>
        /// Defaults: every group id and adaptivityVersion are 1.
        /// </summary>
        public FocusGroupInfo()
        {
            levelsFocusGroup = productsFocusGroup = questStarsFocusGroup = questsFocusGroup = adaptivityVersion = 1;
            levelsAvailable = CustomBuildSettings.Instance.defaultLevelsAvailable;
        }

        /// <summary>
        /// Points all four group ids at one id; AbstractUserProfileProvider.FocusGroup uses this
        /// when only a numeric id is stored.
        /// </summary>
        public FocusGroupInfo(int id)
        {
            levelsFocusGroup = productsFocusGroup = questStarsFocusGroup = questsFocusGroup = id;
            adaptivityVersion = 1;
            levelsAvailable = CustomBuildSettings.Instance.defaultLevelsAvailable;
        }

        /// <summary>
        /// Each key is prefix plus a capitalised name. A key whose node compares equal to null, or
        /// prints as "null", falls back to selfId for the four group ids, the build default for
        /// LastLevel and 1 for AdaptivityVersion. Example: prefix "fg", selfId 3 and only
        /// fgLevelsFocusGroup 7 present gives levels 7 and products, quests and stars 3.
        /// </summary>
        public static FocusGroupInfo FromJson(JSONNode json, int selfId, string prefix)
        {
            FocusGroupInfo groupInfo = new FocusGroupInfo();
            
            string fieldName = prefix + "LevelsFocusGroup";
            
            if (json[fieldName] == null || json[fieldName].ToString() == "null") 
            {
                groupInfo.levelsFocusGroup = selfId;
            }
            else
            {
                groupInfo.levelsFocusGroup = json[fieldName].AsInt;
            }

            fieldName = prefix + "ProductsFocusGroup";
            
            if (json[fieldName] == null || json[fieldName].ToString() == "null") 
            {
               groupInfo.productsFocusGroup = selfId;
            }
            else
            {
                groupInfo.productsFocusGroup = json[fieldName].AsInt;
            }

            fieldName = prefix + "QuestsFocusGroup";
            
            if (json[fieldName] == null || json[fieldName].ToString() == "null") 
            {
                groupInfo.questsFocusGroup = selfId;
            }
            else
            {
                groupInfo.questsFocusGroup = json[fieldName].AsInt;
            }

            fieldName = prefix + "QuestStarsFocusGroup";
            
            if (json[fieldName] == null || json[fieldName].ToString() == "null") 
            {
                groupInfo.questStarsFocusGroup = selfId;
            }
            else
            {
                groupInfo.questStarsFocusGroup = json[fieldName].AsInt;
            }

            fieldName = prefix + "LastLevel";
            
            if (json[fieldName] == null || json[fieldName].ToString() == "null") 
            {
                groupInfo.levelsAvailable = CustomBuildSettings.Instance.defaultLevelsAvailable;
            }
            else
            {
                groupInfo.levelsAvailable = json[fieldName].AsInt;
            }

            fieldName = prefix + "AdaptivityVersion";
            
            if (json[fieldName] == null || json[fieldName].ToString() == "null") 
            {
                groupInfo.adaptivityVersion = 1;
            }
            else
            {
                groupInfo.adaptivityVersion = json[fieldName].AsInt;
            }

            return groupInfo;
        }

        /// <summary>
        /// Same fallbacks as FromJson but with camel-case key suffixes, which are the keys ToJson
        /// writes; with an empty prefix it reads ToJson's output back field for field.
        /// </summary>
        public static FocusGroupInfo FromJsonLowCase(JSONNode json, int selfId, string prefix)
        {
            FocusGroupInfo groupInfo = new FocusGroupInfo();
            
            string fieldName = prefix + "levelsFocusGroup";
            
            if (json[fieldName] == null || json[fieldName].ToString() == "null") 
            {
                groupInfo.levelsFocusGroup = selfId;
            }
            else
            {
                groupInfo.levelsFocusGroup = json[fieldName].AsInt;
            }

            fieldName = prefix + "productsFocusGroup";
            
            if (json[fieldName] == null || json[fieldName].ToString() == "null") 
            {
               groupInfo.productsFocusGroup = selfId;
            }
            else
            {
                groupInfo.productsFocusGroup = json[fieldName].AsInt;
            }

            fieldName = prefix + "questsFocusGroup";
            
            if (json[fieldName] == null || json[fieldName].ToString() == "null") 
            {
                groupInfo.questsFocusGroup = selfId;
            }
            else
            {
                groupInfo.questsFocusGroup = json[fieldName].AsInt;
            }

            fieldName = prefix + "questStarsFocusGroup";
            
            if (json[fieldName] == null || json[fieldName].ToString() == "null") 
            {
                groupInfo.questStarsFocusGroup = selfId;
            }
            else
            {
                groupInfo.questStarsFocusGroup = json[fieldName].AsInt;
            }

            fieldName = prefix + "lastLevel";
            
            if (json[fieldName] == null || json[fieldName].ToString() == "null") 
            {
                groupInfo.levelsAvailable = CustomBuildSettings.Instance.defaultLevelsAvailable;
            }
            else
            {
                groupInfo.levelsAvailable = json[fieldName].AsInt;
            }

            fieldName = prefix + "adaptivityVersion";
            
            if (json[fieldName] == null || json[fieldName].ToString() == "null") 
            {
                groupInfo.adaptivityVersion = 1;
            }
            else
            {
                groupInfo.adaptivityVersion = json[fieldName].AsInt;
            }
            return groupInfo;
        }
        

        /// <summary>
        /// Keys carry no prefix. levelsAvailable is written under lastLevel to match the LastLevel
        /// and lastLevel keys the parsers read.
        /// </summary>
        public JSONNode ToJson()
        {
            JSONClass json = new JSONClass();

            string fieldName = "levelsFocusGroup";
            json[fieldName].AsInt = levelsFocusGroup;
            
            fieldName = "productsFocusGroup";
            json[fieldName].AsInt = productsFocusGroup;

            fieldName = "questsFocusGroup";
            json[fieldName].AsInt = questsFocusGroup;

            fieldName = "questStarsFocusGroup";
            json[fieldName].AsInt = questStarsFocusGroup;

            fieldName = "lastLevel";
            json[fieldName].AsInt = levelsAvailable;

            fieldName = "adaptivityVersion";
            json[fieldName].AsInt = adaptivityVersion;

            return json;
        }

        /// <summary>
        /// Two nulls are equal, and a null against a non-null is unequal. Otherwise all six fields
        /// must match, levelsAvailable included. ReferenceEquals is used because == here would
        /// recurse into this operator.
        /// </summary>
        public static bool operator== (FocusGroupInfo a, FocusGroupInfo b)
        {
            if (System.Object.ReferenceEquals (a, null) && System.Object.ReferenceEquals (b, null))
                return true;

            if (System.Object.ReferenceEquals (a, null) && !System.Object.ReferenceEquals (b, null))
                return false;

            if (!System.Object.ReferenceEquals (a, null) && System.Object.ReferenceEquals (b, null))
                return false;

            return (a.levelsFocusGroup == b.levelsFocusGroup) &&
                   (a.productsFocusGroup == b.productsFocusGroup) &&
                   (a.questsFocusGroup == b.questsFocusGroup) &&
                   (a.questStarsFocusGroup == b.questStarsFocusGroup) &&
                   (a.levelsAvailable == b.levelsAvailable) &&
                   (a.adaptivityVersion == b.adaptivityVersion);
        }

        public static bool operator!= (FocusGroupInfo a, FocusGroupInfo b)
        {
            return !(a == b);
        }

        /// <summary>
        /// An object of another type becomes null through the as cast, so it compares unequal.
        /// </summary>
        public override bool Equals(System.Object o)
        {
            if (System.Object.ReferenceEquals (this, o))
                return true;

            if (o == null)
                return false;

            return (this == o as FocusGroupInfo);
        }

        /// <summary>
        /// Multiplication binds tighter than ^, so each field is scaled by its own prime before the
        /// XOR. Equal objects hash alike because the same six fields feed both this and ==.
        /// Example: all ids 1 and 108 levels gives 2^3^5^7^1188^13 = 1194.
        /// </summary>
        public override int GetHashCode()
        {
            return levelsFocusGroup * 2 ^ productsFocusGroup * 3 ^ 
                   questsFocusGroup * 5 ^ questStarsFocusGroup * 7 ^ 
                   levelsAvailable * 11 ^ adaptivityVersion * 13;
        }
    }
}
