using System.Collections.Generic;

/// <summary>
/// Settings of one game world: its name, popup folder, first level and scene names keyed
/// "preloader", "lvlSelector" and "inGame".
/// </summary>
public interface IGameSettingsModel
{
    string gameName { get; }
    string popupSubDir { get; }
    string firstLvlName { get; }
    Dictionary<string, string> scenes { get; }
}
