using Assets.Modules.utils.singletone;
using Assets.Scripts.gameModules.gameSettings;
using UnityEngine;

/// <summary>
/// The lobby's music source, muted by the music setting. It registers itself so that the level's
/// music controller can find it and stop it.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class LobbyMusic : CDMusic
{
    protected override void Start()
    {
        ComponentProvider.RegisterComponent(typeof(LobbyMusic), this);
        base.Start();
    }
}
