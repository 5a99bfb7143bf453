/*
 * Base for editor brushes: a brush paints a grid cell through Draw and can expose the model of its
 * element layout.
 */
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4 {
    public class Brush : MonoBehaviour{
        public virtual bool Draw(CellPositionLayout cellPosL, Assets.Scripts.Utils.MVVMUtils.BaseModel baseModel = null){
            DebugConsole.Log(gameObject.name);
            return true;
        }
        public virtual ElementLayout GetLayout(){
            return null;
        }
        /// <summary>
        /// Delegates to GetLayout, which is null in this base class, so a plain Brush yields a null
        /// model.
        /// </summary>
        public Assets.Scripts.Utils.MVVMUtils.BaseModel GetModel() {
            var layout = GetLayout();
            if (layout != null) {
                return layout.GetModel();
            } else {
                return null;
            }
        }
    }
}
