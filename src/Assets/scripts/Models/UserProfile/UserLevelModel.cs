/*
 * Records one played level: its timing, result, stars, progress and the boosts used, and converts
 * it to and from a JSON object. ToJson writes every field as a string or an array. FromJson starts
 * from defaults and overwrites only the keys present.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils;
using Assets.modules.utils.Json;

namespace Assets.scripts.Models.UserProfile
{
    [Serializable]
    public class UserLevelModel
    {
        public bool IsCompleted;

        public string Episode;

        public string Level;

        public DateTime StartTime;

        public DateTime EndTime;

        public bool IsWin;

        public List<String> UsedBoosts = new List<string>();

        public int stars;
        public float progress;


        public UserLevelModel()
        {
        }

        public JSONNode ToJson()
        {
            // StartTime, EndTime and progress are written with ToString, so their text depends on
            // the current culture.
            return new JSONClass
            {
                {"IsCompleted", IsCompleted.ToString()},
                {"Episode", Episode},
                {"Level", Level},
                {"StartTime", StartTime.ToString()},
                {"EndTime", EndTime.ToString()},
                {"IsWin", IsWin.ToString()},
                {"stars", stars.ToString()},
                {"progress", progress.ToString()},
                {"UsedBoosts", UsedBoosts.ToJson()},
            };

        }

        public static UserLevelModel FromJson(JSONNode json)
        {
            //Throw exception if something wrong
            var model = new UserLevelModel();
            var NodeName = "IsCompleted";
            if (json[NodeName] != null)
            {
                // Booleans were written as bool.ToString text and are read back through AsBool.
                model.IsCompleted = json["IsCompleted"].AsBool;
            }

            NodeName = "Episode";
            if (json[NodeName] != null)
            {
                model.Episode = json["Episode"];
            }

            NodeName = "Level";
            if (json[NodeName] != null)
            {
                model.Level = json["Level"];
            }

            NodeName = "StartTime";
            if (json[NodeName] != null)
            {
                // TryParse writes default on a date it cannot read, so the profile load goes on.
                DateTime.TryParse(json["StartTime"], out model.StartTime);
            }

            NodeName = "EndTime";
            if (json[NodeName] != null)
            {
                DateTime.TryParse(json["EndTime"], out model.EndTime);
            }

            NodeName = "IsWin";
            if (json[NodeName] != null)
            {
                model.IsWin = json["IsWin"].AsBool;
            }

            NodeName = "stars";
            if (json[NodeName] != null)
            {
                // stars and progress stay at 0 when their keys are absent.
                model.stars = json["stars"].AsInt;
            }

            NodeName = "progress";
            if (json[NodeName] != null)
            {
                model.progress = json["progress"].AsFloat;
            }

            // Reset before the key check, so a record without UsedBoosts loads with an empty list
            // rather than null.
            model.UsedBoosts = new List<string>();
            NodeName = "UsedBoosts";
            if (json[NodeName] != null)
            {
                ListJsonExtensions.FromJson(model.UsedBoosts, json["UsedBoosts"].AsArray);
            }
            return model;
        }
    }
}
