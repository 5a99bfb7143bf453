/*
 * Toggle for a season, labelled with the season's name after the base stores the model.
 */
namespace LevelCloning
{
    using Assets.Scripts.GEManagerImpl.geModelManager.models;

    public class SeasonToggle : MapToggle<SeasonModel>
    {
        public override void Init(SeasonModel model)
        {
            base.Init(model);
            Label.text = model.Name;
        }
    }
}
