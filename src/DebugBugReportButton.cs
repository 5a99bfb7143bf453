/*
 * Gathers debug data for a bug report. It builds a mail body carrying the player's focus-group id
 * and creates a folder under the persistent data path named with the current time to the second.
 * It copies the offline database file, the network log and the last crash report into that folder
 * when each exists, then passes the folder to EMailHelper.SendEMail.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Assets.modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using System.IO;

public class DebugBugReportButton : MonoBehaviour
{
	const string email = "support@studio.example";
	
	public void OnClick()
	{
		string focusStr = Assets.Modules.utils.singletone.Singleton<UserProfileController>.Instance.UserProfile.FocusGroupId.ToString();


        string body = "<Описание проблемы>\n\n" +
                "-------------------------- \n" +
                " BugReport \n" +
                " Фокус-группа : " + focusStr;

	    string bugReportFolder = PersistentDataPathProvider.persistentDataPath + "/bug-report" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");

		if(!Directory.Exists(bugReportFolder))
		{
		    Directory.CreateDirectory(bugReportFolder); 
		}
		if(File.Exists(PersistentDataPathProvider.persistentDataPath + "/" + DBFileNames.FbOfflineUds))
		{
		    File.Copy(PersistentDataPathProvider.persistentDataPath + "/" + DBFileNames.FbOfflineUds,bugReportFolder + "/" + DBFileNames.FbOfflineUds);
		}
		if(File.Exists(PersistentDataPathProvider.persistentDataPath + "/network_logs.txt"))
		{
		    File.Copy(PersistentDataPathProvider.persistentDataPath + "/network_logs.txt",bugReportFolder + "/network_logs.txt");
		}

		if(File.Exists(PersistentDataPathProvider.persistentDataPath + "/last_crash_report.txt"))
		{
		    File.Copy(PersistentDataPathProvider.persistentDataPath + "/last_crash_report.txt",bugReportFolder + "/last_crash_report.txt");
		}

		// SendEMail hands this folder to CopyFiles, which deletes and recreates it before copying
		// its own set of files.
		EMailHelper.SendEMail(email, "BugReport", body, bugReportFolder);
		
	}	
}
