/*
 * Holds the tables that adjust a player's karma after a level, plus the settings around them. The
 * values come from three sources: hard-coded defaults in the constructor, the server's delta
 * records via FromServerJson, and a local cache via FromJson, which reads what ToJson writes.
 * RecountKarma picks a tier by level progress, a karma group by the tier's karmaBorders and a
 * column by attempt, then either replaces karma with the table value or adds it. Both parsers
 * start from the constructor, so fields they skip keep the defaults, and every instance fetches
 * the controller that RecountKarma consults.
 */
using Assets.modules.utils.Json;
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;

public class KarmaParametersModel
{
    /// <summary>
    /// One progress tier. recountTable and isAbsolute share the shape [karma group, attempt
    /// column]: a true cell makes the recount value the new karma, while a false one adds it to the
    /// current karma.
    /// </summary>
    public class Tier
    {
        /// <summary>
        /// Ascending karma thresholds; RecountKarma chooses the highest border strictly below the
        /// current karma.
        /// </summary>
        public float[] karmaBorders;
        public float[,] recountTable;
        public bool[,] isAbsolute;
    }

    /// <summary>
    /// In the server path, index n holds the FIRST_ATTEMPT_n_STAR(S) setting for n from 1 to 3, and
    /// index 0 is fixed at 0.
    /// </summary>
    public float[] decreaseOnStars; //if no attempts needed to finish level
    /// <summary>
    /// In the server path, indices 2 to 5 hold WINNING_STREAK_2 to WINNING_STREAK_5 and index 6
    /// holds WINNING_STREAK_NEXT; indices 0 and 1 are fixed at 0.
    /// </summary>
    public float[] decreaseOnSuccessiveWins;
    /// <summary>
    /// Ascending progress fractions. The defaults have five borders for four tiers, while
    /// FromServerJson makes one tier per border.
    /// </summary>
    public float[] tierBorders;
    public Tier[] tiers;
    /// <summary>
    /// The override counts, override values and startFromLevel are only stored and serialized in
    /// this class. The server keys KARMA_OVERRIDE_BOOSTER, KARMA_OVERRIDE_AMULET, their _ATTEMPTS
    /// variants and START_IMPEDING_FROM_LEVEL set them.
    /// </summary>
    public int overrideAttemptsBooster;
    public int overrideAttemptsAmulet;
    public float overrideValueBooster;
    public float overrideValueAmulet;
    public int startFromLevel;
    /// <summary>
    /// Looked up once per instance; RecountKarma reads its useKarmaFix flag when choosing a karma
    /// group.
    /// </summary>
    private AdaptivityVersionController adaptivityVersionController;

    public KarmaParametersModel()
    {
        adaptivityVersionController = ComponentProvider.GetProviderComponent(typeof(AdaptivityVersionController)) as AdaptivityVersionController;
        

        decreaseOnStars = new []{0f, -0.1f, -0.2f, -0.3f};
        decreaseOnSuccessiveWins = new []
        {
            0f,
            0f,
            -0.7f,
            -0.8f,
            -1f,
            -1f,
            -1.5f
        };
        tierBorders = new[]
        {
            0f,
            0.35f,
            0.5f,
            0.75f, 
            1f
        };

        // Sixteen borders split karma into seventeen intervals, matching the seventeen rows of
        // each default tier. Every default table has a single attempt column, so RecountKarma
        // clamps any attempt to column 0.
        var karmaBorders = new[]
        {
            -10f,
            -8f,
            -6f,
            -4f,
            -2f,
            -1f,
            -0.5f,
            0f,
            0.1f,
            0.5f,
            1f,
            2f,
            4f,
            6f,
            8f,
            10f
        };

        // All four default tiers reference this same karmaBorders array, so changing one tier's
        // borders in place changes them all.
        tiers = new Tier[4];

        tiers[0] = new Tier();
        tiers[0].karmaBorders = karmaBorders;
        tiers[0].recountTable = new[,]
        {
            {-8f},
            {-6f},
            {-4f},
            {-2f},
            {-1f},
            {-0.5f},
            {-0.3f},
            {0f},
            {0.3f},
            {0.3f},
            {0.5f},
            {1f},
            {1.5f},
            {2f},
            {2f},
            {2f},
            {2f}
        };
        // Absolute rows are 0 to 7 in tiers 0 and 2 and 0 to 8 in tier 1; the remaining rows add
        // to karma.
        tiers[0].isAbsolute = new[,]
        {
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {false},
            {false},
            {false},
            {false},
            {false},
            {false},
            {false},
            {false},
            {false}
        };

        tiers[1] = new Tier();
        tiers[1].karmaBorders = karmaBorders;
        tiers[1].recountTable = new[,]
        {
            {-9f},
            {-7f},
            {-5f},
            {-3f},
            {-1.5f},
            {-1f},
            {-0.5f},
            {-0.3f},
            {0f},
            {0.2f},
            {0.3f},
            {0.5f},
            {1f},
            {1.5f},
            {2f},
            {2.5f},
            {3f}
        };
        tiers[1].isAbsolute = new[,]
        {
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {false},
            {false},
            {false},
            {false},
            {false},
            {false},
            {false},
            {false}
        };

        tiers[2] = new Tier();
        tiers[2].karmaBorders = karmaBorders;
        tiers[2].recountTable = new[,]
        {
            {-9.5f},
            {-7.5f},
            {-5.5f},
            {-3.5f},
            {-1.5f},
            {-0.7f},
            {-0.3f},
            {0f},
            {0.2f},
            {0.3f},
            {0.5f},
            {1f},
            {1.5f},
            {2f},
            {2.5f},
            {3f},
            {4f}
        };
        tiers[2].isAbsolute = new[,]
        {
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {false},
            {false},
            {false},
            {false},
            {false},
            {false},
            {false},
            {false},
            {false}
        };

        tiers[3] = new Tier();
        tiers[3].karmaBorders = karmaBorders;
        tiers[3].recountTable = new[,]
        {
            {-2f},
            {-10f},
            {-9f},
            {-7f},
            {-5f},
            {-3f},
            {-1.5f},
            {-1f},
            {-0.5f},
            {-0.3f},
            {0f},
            {0.2f},
            {0.3f},
            {0.5f},
            {1f},
            {1.5f},
            {2f}
        };
        // Tier 3 marks rows 1 to 10 absolute, while row 0 and rows 11 to 16 add to karma.
        tiers[3].isAbsolute = new[,]
        {
            {false},
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {true},
            {false},
            {false},
            {false},
            {false},
            {false},
            {false}
        };

        overrideAttemptsBooster = 3;
        overrideAttemptsAmulet = 3;
        overrideValueAmulet = 1f;
        overrideValueBooster = 1f;
        startFromLevel = 24;
    }

    /// <summary>
    /// Builds a model from the server's levelProgressTiers, deltas and settings arrays. It throws
    /// when a delta's karma bound matches no group or when the record counts per group and per
    /// column do not line up.
    /// </summary>
    public static KarmaParametersModel FromServerJson(JSONNode dataJson)
    {
        KarmaParametersModel model = new KarmaParametersModel();

        JSONNode tiersArray = dataJson["levelProgressTiers"];
        model.tierBorders = new float[tiersArray.Count];
        int index = 0;
        foreach (JSONNode tierNode in tiersArray.Childs)
        {
            // Percent bounds become fractions, so 35 becomes 0.35. Sorting afterwards makes border
            // order independent of the JSON order.
            model.tierBorders[index++] = (float) (tierNode["progress_lower_bound"].AsDouble / 100d);
        }
        Array.Sort(model.tierBorders);

        // Maps each tier id to the position of its bound in the sorted array, comparing within
        // 1e-6. Two tiers with equal bounds both map to the first match.
        var mapping = new Dictionary<int, int>();
        foreach (JSONNode tierNode in tiersArray.Childs)
        {
            float progressBound = (float) (tierNode["progress_lower_bound"].AsDouble / 100d);
            for (int i = 0; i < model.tierBorders.Length; i++)
            {
                if (Math.Abs(model.tierBorders[i] - progressBound) < 1e-6)
                {
                    mapping[tierNode["id"].AsInt] = i;
                    break;
                }
            }
        }

        // Tiers are built in mapping order, but each is stored at its sorted position.
        model.tiers = new Tier[model.tierBorders.Length];
        foreach (int tierId in mapping.Keys)
        {
            // First pass over this tier's deltas: it collects karma lower bounds and takes the
            // largest attempt_lower_bound as the column count, so attempt bounds act as 1-based
            // column numbers.
            int rowsCount = 0;
            List<float> boundsList = new List<float>();
            foreach (JSONNode deltaNode in dataJson["deltas"].Childs)
            {
                if (deltaNode["level_progress_tier_id"].AsInt != tierId)
                {
                    continue;
                }
                boundsList.Add(deltaNode["current_karma_lower_bound"].AsFloat);
                int bound = deltaNode["attempt_lower_bound"].AsInt;
                if (bound > rowsCount)
                {
                    rowsCount = bound;
                }
            }

            var bounds = boundsList.ToArray();
            Array.Sort(bounds);
            // Deduplicates the sorted bounds in place, keeping values more than 1e-5 apart;
            // toIndex ends as the number of distinct groups. For example, -1, 0, 0, 2 leaves -1,
            // 0, 2 in the first three slots and toIndex 3. With no deltas, toIndex stays 1, giving
            // one group and zero columns.
            int toIndex = 1;
            for (int i = 1; i < bounds.Length; i++)
            {
                if (Math.Abs(bounds[i] - bounds[toIndex - 1]) > 1e-5)
                {
                    bounds[toIndex++] = bounds[i];
                }
            }
            // These count the records per karma group and per attempt column, so the grid can be
            // checked for completeness afterwards.
            int[] groupWithSumRecords = new int[toIndex];
            for (int i = 0; i < groupWithSumRecords.Length; i++)
            {
                groupWithSumRecords[i] = 0;
            }
            int[] sumRecordsWithGroup = new int[rowsCount];
            for (int i = 0; i < sumRecordsWithGroup.Length; i++)
            {
                sumRecordsWithGroup[i] = 0;
            }
            Tier currentTier = new Tier();
            currentTier.isAbsolute = new bool[toIndex, rowsCount];
            currentTier.recountTable = new float[toIndex, rowsCount];
            foreach (JSONNode deltaNode in dataJson["deltas"].Childs)
            {
                if (deltaNode["level_progress_tier_id"].AsInt != tierId)
                {
                    continue;
                }
                // Second pass places each delta. Its karma bound is looked up among the distinct
                // bounds within 1e-5 to find the row, and attempt_lower_bound minus 1 gives the
                // column, so a bound of 1 fills column 0.
                float currentKarma = deltaNode["current_karma_lower_bound"].AsFloat;
                int groupIndex = -1;
                for (int i = 0; i < bounds.Length; i++)
                {
                    if (Math.Abs(currentKarma - bounds[i]) < 1e-5)
                    {
                        groupIndex = i;
                        break;
                    }
                }

                if (groupIndex == -1)
                {
                    throw new Exception("Unable to find group");
                }
                int attemptIndex = deltaNode["attempt_lower_bound"].AsInt - 1;
                currentTier.isAbsolute[groupIndex, attemptIndex] = deltaNode["is_absolute"].AsBool;
                currentTier.recountTable[groupIndex, attemptIndex] = deltaNode["delta"].AsFloat;
                groupWithSumRecords[groupIndex]++;
                sumRecordsWithGroup[attemptIndex]++;
            }

            // Each group must hold as many records as there are columns, and each column as many
            // as there are groups; otherwise the whole parse throws.
            for (int i = 0; i < groupWithSumRecords.Length; i++)
            {
                if (groupWithSumRecords[i] != sumRecordsWithGroup.Length)
                {
                    throw new Exception("Not all records present");
                }
            }
            for (int i = 0; i < sumRecordsWithGroup.Length; i++)
            {
                if (sumRecordsWithGroup[i] != groupWithSumRecords.Length)
                {
                    throw new Exception("Not all records present");
                }
            }
            // Keeps every distinct bound except the smallest, so bounds -1, 0, 2 give borders 0
            // and 2.
            currentTier.karmaBorders = new float[toIndex - 1];
            for (int i = 1; i < toIndex; i++)
            {
                currentTier.karmaBorders[i - 1] = bounds[i];
            }
            model.tiers[mapping[tierId]] = currentTier;
        }

        // The star and streak arrays are recreated, so any entry whose setting is missing becomes
        // 0 rather than the constructor default. The override values and startFromLevel keep their
        // defaults.
        model.decreaseOnStars = new float[4];
        model.decreaseOnStars[0] = 0f;
        model.decreaseOnSuccessiveWins = new float[7];
        model.decreaseOnSuccessiveWins[0] = 0f;
        model.decreaseOnSuccessiveWins[1] = 0f;

        foreach (JSONNode valNode in dataJson["settings"].Childs)
        {
            // Value gives the key text without quotes; a key not listed here changes nothing.
            string key = valNode["key"].Value;
            if (key == "FIRST_ATTEMPT_1_STAR")
            {
                model.decreaseOnStars[1] = valNode["value"].AsFloat;
            }
            if (key == "FIRST_ATTEMPT_2_STARS")
            {
                model.decreaseOnStars[2] = valNode["value"].AsFloat;
            }
            if (key == "FIRST_ATTEMPT_3_STARS")
            {
                model.decreaseOnStars[3] = valNode["value"].AsFloat;
            }
            if (key == "WINNING_STREAK_2")
            {
                model.decreaseOnSuccessiveWins[2] = valNode["value"].AsFloat;
            }
            if (key == "WINNING_STREAK_3")
            {
                model.decreaseOnSuccessiveWins[3] = valNode["value"].AsFloat;
            }
            if (key == "WINNING_STREAK_4")
            {
                model.decreaseOnSuccessiveWins[4] = valNode["value"].AsFloat;
            }
            if (key == "WINNING_STREAK_5")
            {
                model.decreaseOnSuccessiveWins[5] = valNode["value"].AsFloat;
            }
            if (key == "WINNING_STREAK_NEXT")
            {
                model.decreaseOnSuccessiveWins[6] = valNode["value"].AsFloat;
            }
            if (key == "KARMA_OVERRIDE_AMULET")
            {
                model.overrideValueAmulet = valNode["value"].AsFloat;
            }
            if (key == "KARMA_OVERRIDE_BOOSTER")
            {
                model.overrideValueBooster = valNode["value"].AsFloat;
            }
            if (key == "KARMA_OVERRIDE_AMULET_ATTEMPTS")
            {
                model.overrideAttemptsAmulet = valNode["value"].AsInt;
            }
            if (key == "KARMA_OVERRIDE_BOOSTER_ATTEMPTS")
            {
                model.overrideAttemptsBooster = valNode["value"].AsInt;
            }

            if (key == "START_IMPEDING_FROM_LEVEL")
            {
                model.startFromLevel = valNode["value"].AsInt;
            }
        }

        return model;
    }
    
    /// <summary>
    /// Reads the layout ToJson writes. Each table's width comes from the first row of recountTable,
    /// and isAbsolute is sized the same. Every row must therefore have that width, and isAbsolute
    /// must fit within recountTable's dimensions.
    /// </summary>
    public static KarmaParametersModel FromJson(JSONNode dataJson)
    {
        KarmaParametersModel model = new KarmaParametersModel();
        model.decreaseOnStars = GetArray(dataJson["decreaseOnStars"]);
        model.decreaseOnSuccessiveWins = GetArray(dataJson["decreaseOnSuccessiveWins"]);
        model.tierBorders = GetArray(dataJson["tierBorders"]);

        int tiersCount = dataJson["tiers"].Count;
        model.tiers = new Tier[tiersCount];
        int tierIndex = 0;
        int i, j;
        foreach (JSONNode tierNode in dataJson["tiers"].Childs)
        {
            Tier tier = new Tier();
            tier.karmaBorders = GetArray(tierNode["karmaBorders"]);
            int rows = tierNode["recountTable"].Count;
            int columns = tierNode["recountTable"][0].Count;
            tier.recountTable = new float[rows, columns];
            i = 0;
            foreach (JSONNode rowNode in tierNode["recountTable"].Childs)
            {
                j = 0;
                foreach (JSONNode cellNode in rowNode.Childs)
                {
                    tier.recountTable[i, j++] = cellNode.AsFloat;
                }
                i++;
            }
            
            tier.isAbsolute = new bool[rows, columns];
            i = 0;
            foreach (JSONNode rowNode in tierNode["isAbsolute"].Childs)
            {
                j = 0;
                foreach (JSONNode cellNode in rowNode.Childs)
                {
                    tier.isAbsolute[i, j++] = cellNode.AsBool;
                }
                i++;
            }
            model.tiers[tierIndex++] = tier;
        }

        model.overrideAttemptsBooster = dataJson["overrideAttemptsBooster"].AsInt;
        model.overrideAttemptsAmulet = dataJson["overrideAttemptsAmulet"].AsInt;

        model.overrideValueBooster = dataJson["overrideValueBooster"].AsFloat;
        model.overrideValueAmulet = dataJson["overrideValueAmulet"].AsFloat;

        model.startFromLevel = dataJson["startFromLevel"].AsInt;
        return model;
    }

    /// <summary>
    /// Converts a JSON array to floats in order; an empty array gives an empty result.
    /// </summary>
    private static float[] GetArray(JSONNode c)
    {
        float[] result = new float[c.Count];
        int i = 0;
        foreach (JSONNode valNode in c.Childs)
        {
            result[i++] = valNode.AsFloat;
        }
        return result;
    }
    
    /// <summary>
    /// Serializes every field except the controller, writing each number and bool through ToString
    /// and each table as an array of row arrays. FromJson parses this layout back.
    /// </summary>
    public JSONNode ToJson()
    {
        JSONClass dataJson = new JSONClass();
        
        int i, j, k;
        
        JSONArray bordersArray = new JSONArray();
        for (i = 0; i < decreaseOnStars.Length; i++)
        {
            bordersArray[i] = decreaseOnStars[i].ToString();
        }
        dataJson["decreaseOnStars"] = bordersArray;
        
        bordersArray  = new JSONArray();
        for (i = 0; i < decreaseOnSuccessiveWins.Length; i++)
        {
            bordersArray[i] = decreaseOnSuccessiveWins[i].ToString();
        }
        dataJson["decreaseOnSuccessiveWins"] = bordersArray;

        bordersArray = new JSONArray();
        for (i = 0; i < tierBorders.Length; i++)
        {
            bordersArray[i] = tierBorders[i].ToString();
        }
        dataJson["tierBorders"] = bordersArray;

        dataJson["overrideAttemptsAmulet"] = overrideAttemptsAmulet.ToString();
        dataJson["overrideAttemptsBooster"] = overrideAttemptsBooster.ToString();
        dataJson["overrideValueAmulet"] = overrideValueAmulet.ToString();
        dataJson["overrideValueBooster"] = overrideValueBooster.ToString();
        dataJson["startFromLevel"] = startFromLevel.ToString();

        JSONArray tiersArray = new JSONArray();

        for (i = 0; i < tiers.Length; i++)
        {
            JSONClass tierNode = new JSONClass();
            JSONArray borderRows = new JSONArray();
            for (j = 0; j < tiers[i].karmaBorders.Length; j++)
            {
                borderRows[j] = tiers[i].karmaBorders[j].ToString();
            }
            tierNode["karmaBorders"] = borderRows;

            borderRows = new JSONArray();
            for (j = 0; j < tiers[i].recountTable.GetLength(0); j++)
            {
                JSONArray row = new JSONArray();
                for (k = 0; k < tiers[i].recountTable.GetLength(1); k++)
                {
                    row[k] = tiers[i].recountTable[j, k].ToString();
                }
                borderRows[j] = row;
            }
            tierNode["recountTable"] = borderRows;

            borderRows = new JSONArray();
            for (j = 0; j < tiers[i].isAbsolute.GetLength(0); j++)
            {
                JSONArray row = new JSONArray();
                for (k = 0; k < tiers[i].isAbsolute.GetLength(1); k++)
                {
                    row[k] = tiers[i].isAbsolute[j, k].ToString();
                }
                borderRows[j] = row;
            }
            tierNode["isAbsolute"] = borderRows;

            tiersArray[i] = tierNode;
        }
        dataJson["tiers"] = tiersArray;

        return dataJson;
    }

    /// <summary>
    /// Returns the karma after one level result for the given attempt and progress. Karma comes
    /// back unchanged when the tier, column or group falls outside the tables.
    /// </summary>
    public float RecountKarma(float currentKarma, int attempt, float progress)
    {
        // Stays 0 when progress exceeds every border after the first, so progress 1.2 with the
        // defaults uses tier 0.
        int tierIndex = 0;
        // Scans the borders and keeps the first match. Example: progress 0.4 with
        // borders 0, 0.35, 0.5, 0.75, 1 first matches at 0.5, giving tier 1.
        for (var i = 1; i < tierBorders.Length; i++)
        {
            if (progress <= tierBorders[i])
            {
                tierIndex = i - 1;
                break;
            }
        }

        // When the chosen index has no tier, karma is returned unchanged.
        if (tiers.Length <= tierIndex)
        {
            return currentKarma;
        }
        
        // Scans from the top border for the first one strictly below karma. With useKarmaFix and
        // the default borders, karma 0.3 stops at 0.1, index 8; karma at or below -10 matches none
        // and stays in group 0.
        int actualGroup = 0;
        for (var i = tiers[tierIndex].karmaBorders.Length - 1; i >= 0; i--)
        {
            if(tiers[tierIndex].karmaBorders[i] < currentKarma)
            {
                if (adaptivityVersionController.adaptivityVersionModel.useKarmaFix)
                {
                    actualGroup = i;
                }
                else
                {
                    actualGroup = i + i;
                }
                break;
            }
        }
        
        // Attempts beyond the last column reuse it; with the single-column defaults, every attempt
        // maps to column 0.
        attempt = Math.Min(attempt, tiers[tierIndex].recountTable.GetLength(1) - 1);
        
        if (attempt >= tiers[tierIndex].isAbsolute.GetLength(1))
        {
            return currentKarma;
        }

        if (tiers[tierIndex].recountTable.GetLength(0) <= actualGroup ||
            tiers[tierIndex].isAbsolute.GetLength(0) <= actualGroup)
        {
            return currentKarma;
        }

        // Example with useKarmaFix, tier 0 and karma 0.3: group 8, column 0 holds a relative 0.3,
        // so the result is 0.6. An absolute cell, such as group 0's -8, would replace karma
        // instead.
        if (tiers[tierIndex].isAbsolute[actualGroup, attempt])
        {
            currentKarma = tiers[tierIndex].recountTable[actualGroup, attempt];
        }
        else
        {
            currentKarma += tiers[tierIndex].recountTable[actualGroup, attempt];
        }

        return currentKarma;
    }
}
