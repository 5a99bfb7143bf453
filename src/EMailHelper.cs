/*
 * Sends an e-mail through a static Java method on Android. The subject is prefixed with the device
 * id in parentheses, CopyFiles refills the attachment folder, and the folder path goes to the Java
 * call along with the other fields. Any exception from copying or from the Java call is logged
 * instead of thrown.
 */
using UnityEngine;
using Facebook.Unity;
using System.IO;
using System;


public class EMailHelper {


	/// <summary>
	/// Url может ничего не содержать
	/// </summary>
	public static void SendEMail(string mailTo, string subject, string body = "", string attachmentFolder= "") 
	{
		// Only an empty string selects the default filesToSend folder; a null argument stays null.
		string url = attachmentFolder == string.Empty ? PersistentDataPathProvider.persistentDataPath + "/filesToSend" : attachmentFolder;
		subject = "(" + DeviceIDHelper.Get() + ") " + subject;
		try 
		{
			CopyFiles(url);
			var clazz = new AndroidJavaClass ("com.ast222.SimpleEMail");
			clazz.CallStatic ("sendEMail", mailTo, subject, body, url);
		} catch (Exception ex) 
		{
			DebugConsole.Log(ex);
		}
	}

	private static void CopyFiles(string path)
	{
		try {
			if (Directory.Exists(path)) {
				Directory.Delete (path, true);
			}
			Directory.CreateDirectory (path);
			// The database and profile copies have no existence check, so a missing source throws,
			// and the catch below then skips every copy after it.
			File.Copy (PersistentDataPathProvider.persistentDataPath + "/" + DBFileNames.FbOfflineUds, 
				path + "/" + DBFileNames.FbOfflineUds);
			if(File.Exists(PersistentDataPathProvider.persistentDataPath + "/last_crash_report.txt"))
			{
				File.Copy (PersistentDataPathProvider.persistentDataPath + "/last_crash_report.txt", 
					path + "/last_crash_report.txt");
			}
			File.Copy (PersistentDataPathProvider.persistentDataPath + "/" + DBFileNames.UserProfile,  
				path + "/" + DBFileNames.UserProfile);



		    // Files are sorted by name and renamed by position: the first becomes log.txt and the
		    // rest become log1.txt, log2.txt and so on.
		    string[] logFiles = Directory.GetFiles(PersistentDataPathProvider.persistentDataPath, "log*.txt");
            Array.Sort(logFiles);

		    for (int i = 0; i < logFiles.Length; i++)
		    {
		        if (File.Exists(logFiles[i]))
		        {
                    string uidFileName = i == 0 ? string.Empty : i.ToString();
                    File.Copy(logFiles[i],
                        path + "/" + "log" + uidFileName + ".txt");  
		        }
		    }
		} 
		catch (Exception ex) {
			DebugConsole.Log("CopyFiles error: " + ex);
		}
		
	}

	private static string MyEscapeURL(string url)
	{
		return WWW.EscapeURL(url).Replace("+","%20");
	}
}
