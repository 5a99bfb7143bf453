/*
 * Keeps the current karma parameters, starting from the model's built-in defaults. If karma.json
 * exists in the sandbox, the cached model replaces them, and then the server's data replaces that.
 * Whether the cache is read or no file is found, control reaches OnFileReadFinished, which asks
 * the server. A successful reply replaces the model and is written back to karma.json in the
 * ToJson format that FromJson reads. Until those callbacks run, Karma returns the defaults.
 */
using System;
using System.IO;
using Assets.Modules.utils.FileUtils;
using Assets.modules.ServerApi;
using Assets.scripts.moduleImplementations.ServerApi;
using Assets.modules.utils.Json;
using Assets.Modules.utils.singletone;

public class KarmaParametersProvider 
{
    private KarmaParametersModel karma;
    private readonly string FileName = "karma.json";

    public KarmaParametersProvider()
    {
        karma = new KarmaParametersModel();
        if (File.Exists(FileUtils.GetSandBoxPathToFile(FileName)))
        {
            FileUtils.FileUtilsOpArgs fileUtilsOpArgs = new FileUtils.FileUtilsOpArgs(FileUtils.StorageType.sandbox,
                string.Empty, FileName, FileUtils.FileContentType.textData);
            FileUtils.ReadFile(fileUtilsOpArgs, OnFileRead);
        }
        else
        {
            OnFileReadFinished();
        }
    }

    public KarmaParametersModel Karma
    {
        get { return karma; }
    }

    private void OnFileRead(object obj)
    {
        string str;
        // Only a non-null string is parsed; a parse or conversion error is logged and the earlier
        // model stays in place.
        if ((str = obj as string) != default(string))
        {
            try
            {
                JSONNode json = JSON.Parse(str);
                KarmaParametersModel data = KarmaParametersModel.FromJson(json);
                karma = data;
            }
            catch (Exception e)
            {
                DebugConsole.Log("Error loading KarmaParametersModel: " + e);
            }
        }

        OnFileReadFinished();
    }

    private void OnFileReadFinished()
    {
        // Without an API manager or the karma server API the chain stops here, leaving the
        // defaults or the cached model.
        IServerApiManager apiManager = (IServerApiManager)ComponentProvider.GetProviderComponent(typeof(IServerApiManager));
        if (apiManager == null)
        {
            return;
        }
        CommonKarmaConstantsServerApi karmaServerApi = (CommonKarmaConstantsServerApi)apiManager.GetServerApi(typeof(CommonKarmaConstantsServerApi));
        if (karmaServerApi == null)
        {
            return;
        }
        karmaServerApi.GetKarmaParameters(OnKarmaParametersReceived, OnError);
    }

    /// <summary>
    /// If FromServerJson throws, the exception is logged, nothing is written and the previous model
    /// is kept.
    /// </summary>
    private void OnKarmaParametersReceived(JSONNode obj)
    {
        try
        {
            KarmaParametersModel data = KarmaParametersModel.FromServerJson(obj);
            this.karma = data;
            string dataString = this.karma.ToJson().ToString();
            FileUtils.FileUtilsOpArgs fileUtilsOpArgs = new FileUtils.FileUtilsOpArgs(FileUtils.StorageType.sandbox,
                string.Empty, FileName, FileUtils.FileContentType.textData);
            FileUtils.WriteInFile(fileUtilsOpArgs, OnFileWritten, dataString);
        }
        catch (Exception e)
        {
            DebugConsole.Log("Error loading KarmaParametersModel from server data: " + e);
        }
    }

    private void OnFileWritten(bool obj)
    {
    }
    
    /// <summary>
    /// Server failures are ignored, leaving whichever model was loaded before.
    /// </summary>
    private void OnError(ServerApiError obj)
    {
        
    }
}
