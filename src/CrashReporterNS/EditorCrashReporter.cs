/*
 * A CrashReporter for the editor that shows the report instead of sending it. It creates a
 * GameObject holding an EditorCrashReporterWindow and shows the message text there. One frame
 * later it can delete the last report file.
 */
using System.IO;
using UnityEngine;
using System.Collections;


namespace CrashReporterNS
{
    public class EditorCrashReporter : CrashReporter
    {
        public EditorCrashReporter() : base(string.Empty, "editor", string.Empty, null, null) { }

        protected override int StoreLevelMask { get { return 0x11; } }

        protected override IEnumerator SendReport(CrashReporterMessage message, bool isRemoveLastReportFile)
        {
            GameObject GO = new GameObject("CrashWindow");
            EditorCrashReporterWindow window = GO.AddComponent<EditorCrashReporterWindow>() as EditorCrashReporterWindow;
            window.Show(message.ToString());
            // Wait one frame so the window is set up before the file is removed.
            yield return null;

            if (isRemoveLastReportFile)
            {
                File.Delete(lastReportFullFileName);
            }
        }
    }
}
