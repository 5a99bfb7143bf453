/*
 * After a successful load, runs the base unsubscribe, then applies the configured world model
 * through the WorldSetter.
 */
using Assets.Scripts.gameModules;
using Assets.Scripts.worldSelector;
using UnityEngine;

public class ConcreteWorldLoaderView : LoaderView
{
    public WorldSetter _worldSetter;
    public GameSettingsModelMB _worldModel;

    protected override void onSuccessLoading()
    {
        base.onSuccessLoading();
        _worldSetter.loadWorld(_worldModel);
    }
}
