/*
 * Toggle for a level, labelled with its Title once the base stores the model.
 */
namespace LevelCloning
{
    public class LevelToggle : MapToggle<LvlModel>
    {
        public override void Init(LvlModel model)
        {
            base.Init(model);
            Label.text = model.Title;
        }
    }
}
