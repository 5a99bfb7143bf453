/*
 * Toggle for an episode in the level cloning view, labelled with the episode's name after the base
 * stores the model.
 */
namespace LevelCloning
{
    using Assets.Scripts.GEManagerImpl.geModelManager.models;

    public class EpisodeToggle : MapToggle<EpisodeModel>
    {
        public override void Init(EpisodeModel model)
        {
            base.Init(model);
            Label.text = model.Name;
        }
    }
}
