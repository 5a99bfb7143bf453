/*
 * Builds an HTML report from the saved BotRunningState, writes it to bot_report.html under the
 * persistent data path and opens it. The report has an attempts section that covers only players
 * who reached the last queued level, followed by one statistics block per queued level.
 * Per-player, per-level attempts are filtered out of PassesInfo and cached, keyed by player ID and
 * level name.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.lobby.lvlSelector;
using System.IO;
using Assets.scripts.inGame;

public class BotStatButton : MonoBehaviour {

    BotRunningState state;

    /// <summary>
    /// A cache keyed by player ID, then by level name, holding that player's pass records for that
    /// level.
    /// </summary>
    Dictionary<int, Dictionary<string, List<LevelPassInfo>>> playerLevelAttemptsCache;


    public void GenerateHTMLReport() {
        // The cache is reset because the state is reloaded on every report.
        this.playerLevelAttemptsCache = new Dictionary<int, Dictionary<string, List<LevelPassInfo>>>();
        state = BotRunningState.Load();

        string html = "<!-- DOCTYPE html --><html><head><meta charset=\"utf-8\" /></head><body>";
        if (!state.IsFinished) {
            html += "<h2><span style=\"color:red;\">Прогон бота ещё не завершён</span></h2> ";
        }

        html += GenerateAttemptsStat();

        html += "<h1>Статистика по уровням</h1>";
        foreach (var lvl in state.LevelPassQueue) {
            html += GenerateLevelStat(lvl);
        }                         

        html += "</body></html>";

        string path = string.Format("{0}/bot_report.html", PersistentDataPathProvider.persistentDataPath);
        File.WriteAllText(path, html);

        Application.OpenURL("file:///" + path);
    }

    /// <summary>
    /// Counts the players who tried the level, the players who never won it, and the players whose
    /// only attempt was a win. It then derives statistics on moves spent per win and on losses per
    /// player.
    /// </summary>
    string GenerateLevelStat(LvlModel lvl) {
        string html = "<h2>Уровень " + lvl.Title + " (" +lvl.Name+ ")</h2>\n";
        html += "<ul>";

        List<int> winsResourceSpent = new List<int>();
        int winsFirstTime = 0;
        int looseOnLevel = 0;
        int playOnLevel = 0;        

        foreach(var p in state.Players) {
            var playerAttempts = GetPlayerLevelAttempts(p,lvl);

            // A first-time win means exactly one attempt, and that attempt is a win.
            if(playerAttempts.Count == 1 && playerAttempts[0].IsWin ) {
                ++winsFirstTime;
            }

            bool winFound = false;
            bool currentBotHasAttempts = false;

            foreach(var a in playerAttempts) {
                currentBotHasAttempts = true;

                if(a.IsWin) {
                    // Moves spent are the spent fraction times the total, rounded to nearest, e.g.
                    // 0.62 × 25 = 15.5 gives 16. Only each player's first win is recorded because
                    // of the break.
                    winsResourceSpent.Add((int)(a.ResourceSpent * a.ResourceTotal + 0.5f));
                    winFound = true;
                    break;
                }
            }

            if(currentBotHasAttempts) {
                ++playOnLevel;

                if(!winFound) {
                    ++looseOnLevel;
                }
            }
        }

        html += "<li>Играло на уровне: " + playOnLevel.ToString() + "</li>";
        html += "<li>Не выиграло уровень: " + looseOnLevel.ToString() + "</li>";

        html += "<li>Выиграло с первого раза: " + winsFirstTime.ToString() + "</li>";

        double resourceAvg = 0;
        
        foreach(var ws in winsResourceSpent) {
            resourceAvg += ws;
        }
        // The mean of those first-win move counts.
        resourceAvg /= winsResourceSpent.Count;

        float averageResourceLoosedProgress = 0.0f;
        int cntLoosedAttempts = 0;

        foreach (var p in state.Players) {
            var playerAttempts = GetPlayerLevelAttempts(p, lvl);

            for (int i = 0; i < playerAttempts.Count; ++i) {
                // Any attempt with progress below 1 counts as a lost attempt here, and its
                // progress is averaged.
                if(playerAttempts[i].Progress < 1.0f) {
                    averageResourceLoosedProgress += playerAttempts[i].Progress;
                    cntLoosedAttempts++;
                }
            }
        }
        if (cntLoosedAttempts > 0) {
            html += "<li>Средний прогресс при проигрыше: " + averageResourceLoosedProgress / (float)cntLoosedAttempts + "</li>";
        } else {
            html += "<li>Средний прогресс при проигрыше: НЕТ </li>";
        }

        html += "<li>В среднем тратится ходов: " + resourceAvg.ToString() + "</li>";

        double sigma = 0;

        foreach(var ws in winsResourceSpent) {
            sigma += (ws - resourceAvg) * (ws - resourceAvg);
        }
        // A population standard deviation that divides by the count, e.g. values 10 and 14 give a
        // mean of 12 and sigma √((4+4)/2) = 2.
        sigma /= winsResourceSpent.Count;

        sigma = System.Math.Sqrt(sigma);
        html += "<li>Среднеквадратическое отклонение количества ходов: "+sigma.ToString()+"</li>";

        var wsData = winsResourceSpent.ToArray();
        System.Array.Sort(wsData);

        // Sorted ascending, so the lowest values come first. For 10 wins, idx75 = (int)(2.5+0.5) =
        // 3, so the "best" figures average indices 0..3 and the "worst" figures average 4..9.
        int idx75 = (int)(wsData.Length * 0.25 + 0.5);

        List<int> levelLooseCnt = new List<int>();

        foreach (var p in state.Players) {
            var playerAttempts = GetPlayerLevelAttempts(p, lvl);
            // Losses are attempts minus wins. A player with no attempts on this level adds 0.
            int playerLooseCnt = playerAttempts.Count;
            foreach(var a in playerAttempts) {
                if(a.IsWin) {
                    playerLooseCnt--;
                }                
            }
            levelLooseCnt.Add(playerLooseCnt);
        }

        var playerLooseCntData = levelLooseCnt.ToArray();
        System.Array.Sort(playerLooseCntData);

        int playerlooseCntIdx75 = (int)(playerLooseCntData.Length * 0.25 + 0.5);


        // The total shown is the amount of the level's first lobby resource.
        html += "<li>У 75% худших расходуется ходов: " + Avg(wsData, idx75+1, wsData.Length)+" из "+lvl.LobbyData.Resources[0].Amount+"</li>";
        html += "<li>У 75% худших количество неудачных попыток: " + Avg(playerLooseCntData, playerlooseCntIdx75 + 1, playerLooseCntData.Length) + "</li>";

        html += "<li>У 25% лучших расходуется ходов: " + Avg(wsData, 0, idx75+1) + " из " + lvl.LobbyData.Resources[0].Amount + "</li>";
        html += "<li>У 25% лучших количество неудачных попыток: " + Avg(playerLooseCntData, 0, playerlooseCntIdx75 + 1) + "</li>";


        html += "</ul>";

        html += "<h3>Среднее количество попыток до выигрыша</h3>";
        html += "<table border=1 cellpadding=5><tr><th>Тупость</th><th>Докупка ходов</th><th>Попытки</th></tr>";
        // Rows test RandomChance on half-open ranges [a,b), so exactly 1.0 matches no row. Columns
        // test AddMovesChance on closed ranges, so 0.75 falls into both columns.
        double[] tChances = new double[] { 0, 0.25, 0.50, 0.75, 1.0 };
        double[] addMovesChances = new double[] { 0.5, 0.75, 1.0 };
        for(int i = 0; i < tChances.Length-1; ++i) {
            for(int j = 0; j < addMovesChances.Length-1; ++j) {
                double botsCount = 0, avgLooseCnt = 0;
                foreach(var p in state.Players) {
                    if(p.RandomChance >= tChances[i] &&
                       p.RandomChance < tChances[i+1] &&
                       p.AddMovesChance >= addMovesChances[j] &&
                       p.AddMovesChance <= addMovesChances[j + 1] ) {
                        var playerAttempts = GetPlayerLevelAttempts(p, lvl);
                        if(playerAttempts.Count > 0) {
                            botsCount++;
                            // Adds every attempt, including the winning one, to the per-bucket
                            // attempt total.
                            avgLooseCnt += playerAttempts.Count;
                        }
                    }
                }
                html += "<tr>";
                html += string.Format("<td>{0}-{1}</td>", tChances[i], tChances[i + 1]);
                html += string.Format("<td>{0}-{1}</td>", addMovesChances[j], addMovesChances[j + 1]);
                html += "<td>" + (avgLooseCnt/botsCount).ToString() + "</td>";
                html += "</tr>";
            }
        }

        html += "</table>";

        return html;
    }

    List<LevelPassInfo> GetPlayerLevelAttempts(BotPlayerInfo p, LvlModel lvl) {
        // Returns the cached list when this player and level were already filtered in this report.
        if(this.playerLevelAttemptsCache.ContainsKey(p.ID) && this.playerLevelAttemptsCache[p.ID].ContainsKey(lvl.Name) ) {
            return this.playerLevelAttemptsCache[p.ID][lvl.Name];
        }
        else {
            List<LevelPassInfo> result = new List<LevelPassInfo>();
            foreach (var a in state.PassesInfo) {
                if(a.PlayerID == p.ID && a.Level.Name == lvl.Name) {
                    result.Add(a);
                }
            }
            if (!playerLevelAttemptsCache.ContainsKey(p.ID)) {
                playerLevelAttemptsCache[p.ID] = new Dictionary<string, List<LevelPassInfo>>();
            }
            playerLevelAttemptsCache[p.ID][lvl.Name] = result;
            return result;
        }
    }

    /// <summary>
    /// Counts pass records per player, but only for players who reached the last queued level.
    /// Players who did not reach it are gathered in a set and reported in a count at the end.
    /// </summary>
    string GenerateAttemptsStat() {
        string html = "<h1>Количество попыток на прохождение набора уровней</h1>\n";

        SerializableDictionary<int, int> plAttempts = new SerializableDictionary<int, int>();
        HashSet<int> unfinishedPlayers = new HashSet<int>();

        for (int i = 0; i < state.PassesInfo.Count; ++i) {
            int currentID = state.PassesInfo[i].PlayerID;
            if (!PlayerFinished(currentID)) {
                if(!unfinishedPlayers.Contains(currentID)) unfinishedPlayers.Add(currentID);
                continue;
            }            

            if (!plAttempts.ContainsKey(currentID)) {
                plAttempts[currentID] = 0;
            }

            plAttempts[currentID]++;
        }

        if (plAttempts.Count == 0) {
            html += "<h2><span style=\"color:red;\">Никто не прошел все уровни за " + state.MaxPlayerPasses.ToString() + " попыток </span></h2> ";
            return html;
        }

        double[] thresholds = new double[] { 0.05, 0.25, 0.50, 0.75, 0.95, 1.0 };

        var attemptsArray = plAttempts.Values;
        int[] data = new int[attemptsArray.Count];
        int ii = 0;

        foreach (var v in attemptsArray) {
            data[ii++] = v;
        }

        System.Array.Sort(data);

        html += "<table border=1 cellpadding=5><tr><th>Процент игроков</th><th>Число попыток (max)</th><th>Число попыток (avg)</th><th>Число попыток (mean)</th></tr>";
        for (int i = 0; i < thresholds.Length; ++i) {
            // The index is the threshold share of the sorted count, rounded and clamped. For 8
            // players, 0.05 gives 0, 0.5 gives 4, and 1.0 gives 8, which is clamped to 7.
            int idx = (int)(thresholds[i] * data.Length + 0.5);
            if (idx >= data.Length) idx = data.Length - 1;
            int result = data[idx];

            // data[idx/2] is the middle value of the prefix up to idx, and it fills the last
            // column.
            int resultMedian = data[idx / 2];

            // Avg's finish is exclusive, so idx + 1 includes data[idx].
            double avgResult = Avg(data, 0, idx + 1);

            html += string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>", thresholds[i], result, avgResult, resultMedian);
        }
        html += "</table>";

        if(unfinishedPlayers.Count > 0) {
            html += "<h2><span style=\"color:red;\">" + unfinishedPlayers.Count.ToString() + " пользователей не прошли набор уровней за " + state.MaxPlayerPasses.ToString() + " попыток </span></h2>";
        }

        return html;
    }

    /// <summary>
    /// Any record for the last queued level counts as finished, whether it was a win or a loss.
    /// </summary>
    bool PlayerFinished(int pid) {
        foreach(var p in state.PassesInfo) {
            if(p.PlayerID == pid && p.Level.Name == state.LevelPassQueue[state.LevelPassQueue.Count-1].Name) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clamps the range to the array and averages data[start..finish), e.g. [2,4,6] with 0..2 gives
    /// 3. An empty range returns NaN.
    /// </summary>
    double Avg(int[] data, int start, int finish) {
        if (finish > data.Length) finish = data.Length;
        if (start < 0) start = 0;
        if (start >= finish) return double.NaN;

        double result = 0;

        for(int i = start; i < finish; ++i) {
            result += data[i];
        }

        return result / (finish - start);
    }
}
