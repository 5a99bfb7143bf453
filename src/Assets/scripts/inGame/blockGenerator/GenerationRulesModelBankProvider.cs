namespace Assets.scripts.inGame.blockGenerator
{
    /// <summary>
    /// Marker subtype, so the bank of generation rules can be found by component type.
    /// </summary>
    public class GenerationRulesModelBankProvider : ModelBankProvider { }
}
