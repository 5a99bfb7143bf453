using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class InitialDialogueDatabaseSetter : MonoBehaviour {
    public DialogueSystemController controller;
    private DialogueDatabase database;

    /// <summary>
    /// The db argument is overwritten by the provider's database and never read.
    /// </summary>
    public void SetInitialDatabase(DialogueDatabase db) {

        db = (DialogueDatabase)ComponentProvider.GetProviderComponent(typeof(DialogueDatabase));
        if(db != null) {
            // Before the manager exists, setting initialDatabase is enough; afterwards the loaded
            // data has to be reset and the new database added.
            if(controller.DatabaseManager == null) {
                controller.initialDatabase = db;
            }
            else {
                // При одиночном quest-е там будет пустая json, поэтому я ресату базу данных и добавляю нашу, если такова имеется
                controller.DatabaseManager.Reset(DatabaseResetOptions.RevertToDefault);
                controller.AddDatabase(db);
                controller.initialDatabase = db;
                return;
            }
        }

    }

}
