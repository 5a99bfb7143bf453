using System;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CrashReporterNS
{
    /// <summary>
    /// One crash report: where it comes from (environment and code version) and its text, which
    /// is what the report file holds, what is sent and what is shown.
    /// </summary>
    public class CrashReporterMessage
    {
        public string Environment { get; private set; }
        public string CodeVersion { get; private set; }
        public string Text { get; private set; }

        public CrashReporterMessage(string environment, string codeVersion, string text)
        {
            Environment = environment;
            CodeVersion = codeVersion;
            Text = text;
        }

        /// <summary>
        /// The report of one log message: when and where it happened, then the message and its
        /// stack trace.
        /// </summary>
        public static CrashReporterMessage FromLog(string environment, string codeVersion, string condition, string stackTrace, LogType type)
        {
            var text = new StringBuilder();
            text.AppendLine("time: " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + " UTC");
            text.AppendLine("environment: " + environment);
            text.AppendLine("code version: " + codeVersion);
            text.AppendLine("platform: " + Application.platform + ", " + SystemInfo.deviceModel);
            text.AppendLine("scene: " + SceneManager.GetActiveScene().name);
            text.AppendLine("type: " + type);
            text.AppendLine(condition);
            text.Append(stackTrace);
            return new CrashReporterMessage(environment, codeVersion, text.ToString());
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
