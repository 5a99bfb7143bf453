/// <summary>
/// Менеджер игровых сущностей редактора; операции описывает AbstractGEModelManager.
/// </summary>
public interface IGEModelManager {
}
