/*
 * Declares a cell model provider that adds nothing beyond UpdatedModelProvider.
 */
namespace Assets.scripts.inGame {

	public class CellModelProvider : UpdatedModelProvider {

	}
}
