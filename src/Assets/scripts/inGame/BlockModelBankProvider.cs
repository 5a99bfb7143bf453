/*
 * Declares a ModelBankProvider subtype that adds no members of its own.
 */
namespace Assets.scripts.inGame {
    public class BlockModelBankProvider : ModelBankProvider { }
}
