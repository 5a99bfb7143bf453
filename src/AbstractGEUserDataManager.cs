using System;
using System.Collections.Generic;

/// <summary>
/// Зарегистрировать UD модификацию для хранения прогресса игрока
/// </summary>
public abstract class AbstractGEUserDataManager
{
    /// <summary>
    /// These events are abstract, so each subclass declares its own and must raise them itself;
    /// this base class never raises any event.
    /// </summary>
    public abstract event EventHandler<GEUserDataManagerLoadingEventArgs> loadingEventHandler;    
    public abstract event EventHandler<GEUserDataManagerRuntimeErrorEventArgs> runtimeErrorEventHandler;

    
    public abstract event Action ModificationsSyncStarted;
    public abstract event Action<bool> ModificationsSyncCompleted;
    public abstract event Action ModificationsFromServerSynced;
    public abstract event Action ModificationsSyncFailed;

    public abstract BaseModelProvider LocalModelProvider { get; set; }
    public abstract bool IsServerSyncInProgress { get; }
    public abstract bool IsLoaded { get; }

    public abstract void init(AbstractGEModelManager modelManager);
    public abstract void load();

    /// <summary>
    /// Заменить старые данные модели на новую
    /// </summary>
    /// <param name="modifications">На что заменяем</param>
    /// <param name="sync">Делать ли сразу запись</param>
    /// <param name="overwrite">Стоит ли перезаписывать\заменять или стоит попытаться сделать слияние с новыми данными</param>
    public abstract void applayUDModifications(List<UDModification> modifications, bool sync = true, bool overwrite = false, bool serverSync = false);
    /// <summary>
    /// Same defaults as the list version: a bare call writes at once and merges rather than
    /// overwrites, but does not push to the server.
    /// </summary>
    public abstract void applayUDModification(UDModification modification, bool sync = true, bool overwrite = false, bool serverSync = false);

    /// <summary>
    /// Проверка применяются ли модификации
    /// </summary>
    /// <param name="modifications"></param>
    /// <returns>true если применяются</returns>
    public abstract bool checkUDModificationsApplaying(List<UDModification> modifications);
    /// <summary>
    /// Single-item counterpart of the list check, so both should give the same answer for a
    /// one-element list.
    /// </summary>
    public abstract bool checkUDModificationApplaying(UDModification modification);

    public abstract void resetGEUserDataModels();

    public abstract int GetUserLevel();
    public abstract void DoModificationsSyncFromServer();
    /// <summary>
    /// The default null leaves the choice of warning text to the implementation.
    /// </summary>
    public abstract void ShowSyncWarning(string overrideMessage = null);
    public abstract void StopSyncWarning();
}
