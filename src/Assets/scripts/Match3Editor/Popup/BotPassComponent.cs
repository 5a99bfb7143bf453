/*
 * Shows the progress and result of one bot run over a level in a single label. A component is set
 * up either with a runner and a target pass count, or with an exception, which is drawn at once.
 * Run then either reports completion at once (exception case) or passes the runner's RunPasses to
 * HardTaskManager.runHardTask together with OnPassComplete. While the run is going, Update redraws
 * a short counter from the runner's current stats. OnPassComplete then replaces it with a colored
 * summary and invokes the stored callback once.
 */
using Assets.scripts.inGame;
using Assets.scripts.inGame.AdaptiveGameplay;
using Assets.scripts.inGame.AdaptiveGameplay.GameAdapter;
using System;
using UnityEngine;
namespace Assets.scripts.Match3Editor.Popup
{
    public class BotPassComponent : MonoBehaviour
    {
        [SerializeField]
        UILabel label;

        AutoGameRunner botRunner;
        string title;
        int passes;

        Exception exception;
        bool isCompleted;
        Action<BotPassComponent> OnCompletedCallback;

        AdaptivityVersionController adaptivityVersionController;

        public void Init(string title, AutoGameRunner botRunner, int passes)
        {
            this.botRunner = botRunner;
            this.title = title;
            // passes is only the denominator that DrawShortMsg shows; the number of passes
            // actually run comes from Run's totalPasses.
            this.passes = passes;
        }
        public void Init(string title, Exception e)
        {
            this.title = title;
            this.exception = e;
            DrawException();
        }
        public void Run(int totalPasses, float stupidChance, bool enableAdaptivity, Action<BotPassComponent> OnCompletedCallback)
        {
            // The exception overload of Init sets no runner, so the run finishes at once and the
            // callback still receives this component.
            if(exception != null) {
                isCompleted = true;
                if(OnCompletedCallback != null) {
                    OnCompletedCallback(this);
                    OnCompletedCallback = null;
                }
                return;
            }
            isCompleted = false;
            // Kept for OnPassComplete, which clears it after calling it, so one Run invokes it at
            // most once.
            this.OnCompletedCallback = OnCompletedCallback;
            HardTaskManager.runHardTask(obj => botRunner.RunPasses(totalPasses, stupidChance, enableAdaptivity, adaptivityVersionController),
                OnPassComplete);
        }
        void OnPassComplete(object statObj)
        {
            isCompleted = true;
            DrawLongMsg();
            if(OnCompletedCallback != null) {
                OnCompletedCallback(this);
                OnCompletedCallback = null;
            }
        }

        void Update()
        {
            // currentStats can be null before the runner produces any stats. Redrawing stops once
            // isCompleted is set, so the long summary is not overwritten.
            if(botRunner!=null && !isCompleted && botRunner.currentStats != null) {
                DrawShortMsg();
            }
        }

        void DrawShortMsg()
        {
            var stat = botRunner.currentStats;
            // For title "L5" with 37 of 100 passes done, the label reads "L5 | 37/100".
            label.text = string.Format("{0} | {1}/{2}",
                title, stat.totalPasses, passes);
        }
        void DrawLongMsg()
        {
            var stat = botRunner.currentStats;
            const string wcMsgFormat = "{0}:{1}/{2}";
            var wcMsgParts = new string[stat.winConditionTargets.Length];
            // Builds one "name:progress/denominator" part per win condition, where progress is the
            // average over losing passes.
            for(int i = 0; i < stat.winConditionTargets.Length; ++i) {
                wcMsgParts[i] = string.Format(wcMsgFormat,
                    stat.GetWinConditionName(i),
                    stat.GetAverageWinConditionProgressOnLosePasses(i),
                    stat.winConditionDenominators[i]);
            }

            const string msgFormat = "[000000][b]{0}[/b] | win:{1}{2}[000000]" +
                "/lose:{3}{4}[000000]" +
                "/fail:{5}{6}[000000]({7}) | steps:{8} | scores:{9} | wc:{10}";
            // The tags are NGUI color and bold codes. A count is tinted only when above zero: 2
            // errors show in red, 0 in black. The value in parentheses is the total number of
            // passes.
            label.text = string.Format(msgFormat,
                title,
                stat.WinPasses > 0 ? "[006600]" : "[000000]", stat.WinPasses,
                stat.LosePasses > 0 ? "[666600]" : "[000000]", stat.LosePasses,
                stat.ErrorPasses > 0 ? "[ff0000]" : "[000000]", stat.ErrorPasses, stat.totalPasses,
                stat.AverageMovesOnWinPasses, stat.AverageScores, string.Join(" ", wcMsgParts));
            // Error messages are logged one by one after a header line holding the title.
            if (stat.Errors.Count > 0) {
                Debug.LogError(title);
                foreach (string errorMsg in stat.Errors) {
                    Debug.LogError(errorMsg);
                }
            }
        }
        void DrawException()
        {
            const string msgFormat = "[000000][b]{0}[/b] | [660000]{1}: {2}";
            label.text = string.Format(msgFormat, title,
                exception.GetType().Name, exception.Message);
            Debug.LogError(title);
            Debug.LogException(exception);
        }

        void OnDestroy()
        {
            // A completion that arrives after destruction then finds no callback to invoke.
            OnCompletedCallback = null;
        }
    }
}
