// The level editor's start: the engine's part of running the editor, and the user at its first scene. It creates
// the objects that EditorPreloader holds, runs frames in real time and does what the user does: types the login and
// password, taps Log in, picks the server (or the first one listed), taps Load, until the editor scene opens; a server
// the editor does not list ends the start there.
// Usage: dotnet run --project stubs/Player -- --editor LOGIN PASSWORD [SERVER] [--data DIR] [--frames N] [--hosts MAP]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Modules.utils.singletone;
using Assets.scripts.Match3Editor.Loader;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityUtils.GameEventModule;

public static partial class Program
{
    private const string EditorScene = "InGameEditor4";

    // What EditorPreloader holds: the login form, the server selector, the loader with its scene list and log label,
    // and the editor's GE manager that lives on.
    public sealed class EditorPreloader
    {
        public GameObject Form;
        public UIInput Login;
        public UIInput Password;
        public UIButton LoginButton;
        public ServerSelectorView Selector;
        public UIPopupList Games;
        public UIPopupList Servers;
        public UIButton LoadButton;
        public UIPopupList Scenes;
        public UILabel Logs;
        public EditorGEManager Manager;
    }

    private static int RunEditor(string[] args)
    {
        int options = args.Length > 3 && !args[3].StartsWith("--") ? 4 : 3;
        int frames = InitEngine(args, options, "match3-editor");
        // The editor runs in its project folder, the parent of Assets (the export finds its templates there).
        Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.dataPath));
        SceneManager.sceneLoaded += (scene, mode) => Debug.Log("Editor: scene " + scene.name + " loaded");
        EditorPreloader preloader = LoadEditorPreloader();

        int loginTapped = -1;
        bool loadTapped = false;
        string shown = preloader.Logs.text;
        int ran = RunFrames(frames, frame =>
        {
            if (preloader.Logs.text != shown)
                Debug.Log("Editor: the loader shows: " + (shown = preloader.Logs.text));
            if (loginTapped < 0)
            {
                TapEditorLogIn(preloader, args[1], args[2]);
                loginTapped = frame;
            }
            else if (!loadTapped && preloader.Selector.gameObject.activeSelf)
            {
                if (!TapEditorLoad(preloader, options == 4 ? args[3] : null)) return false;
                loadTapped = true;
            }
            else if (!loadTapped && frame - loginTapped > 5 / FrameTime)
            {
                Debug.Log("Editor: the login form is still up");
                return false;
            }
            return SceneManager.GetActiveScene().name != EditorScene;
        });
        string active = SceneManager.GetActiveScene().name;
        Debug.Log($"Editor: {ran} frames run, active scene: {active}, quit requested: {Engine.QuitRequested}");
        return active == EditorScene ? 0 : 1;
    }

    // EditorPreloader: the game settings (kept across loads), the event manager in single scope, the editor's GE
    // manager (kept across loads), the loader (its scene list: the editor and the export to the game), the server
    // selector (hidden until the login is let in; Load starts the loader) and the login form.
    public static EditorPreloader LoadEditorPreloader()
    {
        var preloader = new EditorPreloader();
        LoadSceneObject("Settings", go => { }, "SimpleGameSettings", "Immortal");
        ComponentProvider.RegisterInSingleScope(typeof(GameEventManager));
        LoadSceneObject("GEManager", go => preloader.Manager = go.GetComponent<EditorGEManager>(), "EditorGEManager", "Immortal");

        EditorLoader loader = null;
        LoadSceneObject("Loader", go =>
        {
            loader = go.GetComponent<EditorLoader>();
            preloader.Scenes = Child(go, "Scenes").AddComponent<UIPopupList>();
            preloader.Scenes.items.AddRange(new[] { EditorScene, "ServerToMobile" });
            preloader.Scenes.Set(EditorScene, false);
            preloader.Logs = Child(go, "Logs").AddComponent<UILabel>();
            Set(loader, "geManager", preloader.Manager);
            Set(loader, "sceneNamePopupList", preloader.Scenes);
            Set(loader, "logsLabel", preloader.Logs);
        }, "EditorLoader");

        GameObject selector = new GameObject("ServerSelector");
        selector.SetActive(false);
        preloader.Selector = selector.AddComponent<ServerSelectorView>();
        preloader.Games = Child(selector, "Games").AddComponent<UIPopupList>();
        preloader.Games.Set("Tropical Forest", false);
        preloader.Servers = Child(selector, "Servers").AddComponent<UIPopupList>();
        preloader.LoadButton = Child(selector, "Load").AddComponent<UIButton>();
        preloader.LoadButton.onClick.Add(new EventDelegate(preloader.Selector.OnBtnClick));
        Set(preloader.Selector, "gameList", preloader.Games);
        Set(preloader.Selector, "serverPopupList", preloader.Servers);
        Set(preloader.Selector, "editorLoader", loader);
        Set(preloader.Selector, "loadingBtn", preloader.LoadButton);

        LoadSceneObject("Authorize", go =>
        {
            var authorize = go.GetComponent<Authorize>();
            preloader.Form = go;
            preloader.Login = Child(go, "Login").AddComponent<UIInput>();
            preloader.Password = Child(go, "Password").AddComponent<UIInput>();
            preloader.LoginButton = Child(go, "LogIn").AddComponent<UIButton>();
            preloader.LoginButton.onClick.Add(new EventDelegate(authorize.OnLogIn));
            Set(authorize, "loginInput", preloader.Login);
            Set(authorize, "passwordInput", preloader.Password);
            Set(authorize, "serverSelectorView", preloader.Selector);
        }, "Authorize");
        return preloader;
    }

    // The user types the login and password into the form and taps Log in.
    public static void TapEditorLogIn(EditorPreloader preloader, string login, string password)
    {
        Debug.Log("Editor: the user types login " + login + " and a password and taps Log in");
        preloader.Login.value = login;
        preloader.Password.value = password;
        UICamera.Click(preloader.LoginButton.gameObject);
    }

    // The user picks the server of that name (looked for under each game, the chosen one first), or the first one
    // listed, and taps Load (true). When no game lists a server of that name, the start says so, naming those listed,
    // and taps nothing (false).
    public static bool TapEditorLoad(EditorPreloader preloader, string server)
    {
        Predicate<string> named = s => server == null || s.StartsWith(server + " (");
        var listed = new List<string>(preloader.Servers.items);
        foreach (string game in preloader.Games.items.ToArray())
        {
            if (preloader.Servers.items.Exists(named)) break;
            preloader.Games.value = game;
            listed.AddRange(preloader.Servers.items);
        }
        if (!preloader.Servers.items.Exists(named))
        {
            Debug.Log("Editor: the editor lists no server " + server + "; it lists: "
                + string.Join(", ", listed.Select(s => s.Remove(s.LastIndexOf(" ("))).Distinct()));
            return false;
        }
        preloader.Servers.value = preloader.Servers.items.Find(named);
        Debug.Log("Editor: the user picks server " + preloader.Servers.value + " and taps Load");
        UICamera.Click(preloader.LoadButton.gameObject);
        return true;
    }
}
