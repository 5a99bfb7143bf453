using GEM;

namespace Assets.Scripts.inGame.scenarios
{
    /// <summary>
    /// The lose flow of a bonus level, with the model manager at hand for the bonus access resource.
    /// </summary>
    public class BaseLoseBonusScenario : BaseLoseScenario
    {
        protected CommonGEModelManager modelManager;

        protected override void Awake()
        {
            base.Awake();
            modelManager = (CommonGEModelManager)GEManager.getModelManager();
        }
    }
}
