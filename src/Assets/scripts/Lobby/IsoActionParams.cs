/*
 * Holds the serializable parameters of one lobby action step: its kind, target tile, optional
 * random search radii, duration, final facing angle, animator trigger or parameter name, bark
 * group name and a bool. The action runner reads a different subset of these fields for each kind.
 * A copy constructor duplicates an instance field by field, and static helpers build move-type
 * parameters for a given tile.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
    [Serializable]
    public class IsoActionParams
	{
        /// <summary>
        /// The numbers are explicit and have gaps; Unity serializes enum fields by their integer
        /// value, so renumbering would change what stored assets mean.
        /// </summary>
        public enum IsoActionType
        {
            animate = 0,
            move = 1,
            rotate = 2,
            teleportOnTile = 4,
            cancel = 6,
            switchRig = 9,
            switchToDefaultRig = 10,
            setAnimBool = 11,
            crossFade = 12
        }

        [Tooltip("Тип действия")]
        public IsoActionType actionType;

        /// <summary>
        /// The runner picks a random tile only when both the minimum and the maximum are above
        /// zero; otherwise x and y are the target.
        /// </summary>
        [Tooltip("Радиус поиска рандомной координаты")]
        public int randomRadiusMin;
        [Tooltip("Радиус поиска рандомной координаты")]
        public int randomRadiusMax;
        [Tooltip("целевая X координата")]
        public int x;
        [Tooltip("Целевая Y координата")]
        public int y;
        [Tooltip("??? Время выполнения действия")]
        public float time;
        [Tooltip("Направление (угол), в которое объект будет смотреть по окончанию действия")]
        public float direction;
        [Tooltip("Триггер аниматора")]
        public string trigger;
        [Tooltip("Имя группы барков")]
        public string barkGroup;
        public bool boolParam;

        public IsoActionParams(IsoActionType t)
        {
            actionType = t;
        }

        /// <summary>
        /// Copies every field, so later edits to the copy leave the original's values unchanged.
        /// </summary>
        public IsoActionParams(IsoActionParams original)
        {
            actionType = original.actionType;
            randomRadiusMin = original.randomRadiusMin;
            randomRadiusMax = original.randomRadiusMax;
            x = original.x;
            y = original.y;
            time = original.time;
            direction = original.direction;
            trigger = original.trigger;
            barkGroup = original.barkGroup;
            boolParam = original.boolParam;
        }

        /// <summary>
        /// Facing is fixed at 180 degrees; time, trigger and the radii keep their defaults (0, null
        /// and 0).
        /// </summary>
        public static IsoActionParams CreateMoveToTileActionParams(int x, int y)
        {
            return new IsoActionParams(IsoActionParams.IsoActionType.move)
            {
                x = x,
                y = y,
                direction = 180
            };
        }

        public static IsoActionParams CreateTeleportToTileActionParams(int x, int y, float direction)
        {
            return new IsoActionParams(IsoActionParams.IsoActionType.move)
            {
                x = x,
                y = y,
                direction = direction
            };
        }
	}
}
