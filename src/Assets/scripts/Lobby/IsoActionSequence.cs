using System;
using Facebook.Unity;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
    /// <summary>
    /// Параметры последовательности действий по сценарию
    /// </summary>
    [Serializable]
    public class IsoActionSequence
    {
        [Tooltip("Имя последовательности действий")]
        public string sequenceName;

        [Tooltip("Имя объекта который будет выполнять данную последовательность действий")]
        public string performerName;

        //Задержка до выполнения последовательности (в секундах)
        public string delay;

        //Количество скриптовых действий, выполняемых вслед, после начала входящих в последовательность
        public int duration;

        //Сообщение, отправляемое director'у после завершения последовательности действий
        public string endMessage;

        //Пропустить проверку активности объекта- исполнителя. Команда может выполняться на неактивном объекте.
        public bool skipEnableCheck;

        //Параметры скриптовых команд
        public IsoActionParams[] actions = new IsoActionParams[0];

        public IsoActionSequence()
        {
            sequenceName = String.Empty;
            performerName = String.Empty;
            // Re-creates the empty array so actions is never null after construction; delay and
            // endMessage stay null.
            actions = new IsoActionParams[0];
        }

        /// <summary>
        /// Copy constructor: source and source.actions must not be null. The copy gets a new
        /// actions array with each element built by new IsoActionParams, so the two arrays are
        /// never shared.
        /// </summary>
        public IsoActionSequence(IsoActionSequence source)
        {
            sequenceName = source.sequenceName;
            performerName = source.performerName;
            delay = source.delay;
            duration = source.duration;
            endMessage = source.endMessage;
            skipEnableCheck = source.skipEnableCheck;
            actions = new IsoActionParams[source.actions.Length];
            for (var a = 0; a < actions.Length; a++ )
            {
                actions[a] = new IsoActionParams(source.actions[a]);
            }
        }

        //Набор действий по умолчанию - передвижение к плитке
        public static IsoActionSequence CreateMoveToTileActionSequence( string performerName, int x, int y )
        {
            var retval = new IsoActionSequence();
            retval.performerName = performerName;
            // Every sequence from this factory shares this name; only performerName tells them
            // apart.
            retval.sequenceName = "isoAliveMoveToTile";
            retval.actions = new IsoActionParams[1];
            retval.actions[0] = IsoActionParams.CreateMoveToTileActionParams(x, y);
            return retval;
        }

        //Набор действий по умолчанию - перемещение на плитку
        public static IsoActionSequence CreateTeleportToTileActionSequence(string performerName, int x, int y, float direction)
        {
            var retval = new IsoActionSequence();
            retval.performerName = performerName;
            retval.sequenceName = "isoAliveTeleportToTile";
            retval.actions = new IsoActionParams[1];
            retval.actions[0] = IsoActionParams.CreateTeleportToTileActionParams(x, y, direction);
            return retval;
        }
    }
}
