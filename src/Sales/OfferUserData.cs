/*
 * Persistent per-offer counters and timestamps, registered as numeric user-data fields, plus a
 * state machine read from them. GetOfferState classifies an offer by comparing its next-start,
 * start, finish and expiration times with the current time. The Create*Modification methods build
 * UDModification records that move the offer between those states by writing the same fields. The
 * fields are only read here; every change goes out through the returned modifications.
 */
using UnityEngine;

namespace Sales
{
    [GEUserData("modelId", "modelName")]
    public class OfferUserData : GEUserData
    {
        /// <summary>
        /// GetOfferState tests these states in the order they are declared.
        /// </summary>
        public enum OfferState { inactive, soonToBeStarted, shouldBeStarted, active, expired, somethingWrong };

        public const string UD_TABLE_NAME = "offers";
        //fields names
        public const string TIMES_OFFERED_FIELD_NAME = "offered";
        public const string TIMES_BOUGHT_FIELD_NAME = "bought";
        public const string NEXT_START_TIME_FIELD_NAME = "next_start_time";
        public const string START_TIME_FIELD_NAME = "start_time";
        public const string EXPIRATION_TIME_FIELD_NAME = "expiration_time";
        public const string FINISHED_TIME_FIELD_NAME = "finished_time";

        GEUDFieldNumeric timesOffered;
        GEUDFieldNumeric timesBought;

        GEUDFieldNumeric nextStartTime;
        GEUDFieldNumeric startTime;
        GEUDFieldNumeric expirationTime;
        GEUDFieldNumeric finishedTime;

        public OfferUserData(OfferModel offerModel) : base(offerModel)
        {
            //fields initial values
            const int INITIAL_TIMES_OFFERED = 0;
            const int INITIAL_TIMES_BOUGHT = 0;

            const int INITIAL_NEXT_START_TIME = 0;
            const int INITIAL_START_TIME = 0;
            const int INITIAL_EXPIRATION_TIME = 0;
            const int INITIAL_FINISHED_TIME = 0;

            //allowed values intervals
            const int MIN = 0;
            const int MAX = int.MaxValue;

            //create fields
            timesOffered = new GEUDFieldNumeric(TIMES_OFFERED_FIELD_NAME, INITIAL_TIMES_OFFERED, 
                GEUDFieldNumeric.SyncStrategy.Delta, MIN, MAX);
            // Each field is registered in the base class's fields dictionary under its name, which
            // is the field-name constant the modifications below target.
            fields.Add(timesOffered.Name, timesOffered);

            timesBought = new GEUDFieldNumeric(TIMES_BOUGHT_FIELD_NAME, INITIAL_TIMES_BOUGHT, 
                GEUDFieldNumeric.SyncStrategy.Delta, MIN, MAX);
            fields.Add(timesBought.Name, timesBought);

            // The four timestamps use the Max sync strategy, unlike the two Delta counters above;
            // all six fields start at 0 and are limited to 0 through int.MaxValue.
            nextStartTime = new GEUDFieldNumeric(NEXT_START_TIME_FIELD_NAME, INITIAL_NEXT_START_TIME,
                GEUDFieldNumeric.SyncStrategy.Max, MIN, MAX);
            fields.Add(nextStartTime.Name, nextStartTime);

            startTime = new GEUDFieldNumeric(START_TIME_FIELD_NAME, INITIAL_START_TIME,
                GEUDFieldNumeric.SyncStrategy.Max, MIN, MAX);
            fields.Add(startTime.Name, startTime);

            expirationTime = new GEUDFieldNumeric(EXPIRATION_TIME_FIELD_NAME, INITIAL_EXPIRATION_TIME,
                GEUDFieldNumeric.SyncStrategy.Max, MIN, MAX);
            fields.Add(expirationTime.Name, expirationTime);

            finishedTime = new GEUDFieldNumeric(FINISHED_TIME_FIELD_NAME, INITIAL_FINISHED_TIME,
                GEUDFieldNumeric.SyncStrategy.Max, MIN, MAX);
            fields.Add(finishedTime.Name, finishedTime);
        }

        public int TimesOffered { get { return timesOffered.Value; } }
        public int TimesBought { get { return timesBought.Value; } }
        /// <summary>
        /// Times shown minus times bought; for example, 5 offered and 2 bought gives 3.
        /// </summary>
        public int TimesNotBought { get { return TimesOffered - TimesBought; } }

        public int NextStartTime { get { return nextStartTime.Value; } }
        public int StartTime { get { return startTime.Value; } }
        public int ExpirationTime { get { return expirationTime.Value; } }
        public int FinishedTime { get { return finishedTime.Value; } }

        /// <summary>
        /// The five checks split on disjoint conditions, so the order in which they are tested does
        /// not change the result. For example, a fresh record with every timestamp at 0 satisfies
        /// start &gt;= next and finished &gt;= start and reads as inactive.
        /// </summary>
        public OfferState GetOfferState(int currentTime)
        {
            if (IsInactive(currentTime))
            {
                return OfferState.inactive;
            }
            else if (IsSoonToBeStarted(currentTime))
            {
                return OfferState.soonToBeStarted;
            }
            else if (IsShouldBeStarted(currentTime))
            {
                return OfferState.shouldBeStarted;
            }
            else if (IsActive(currentTime))
            {
                return OfferState.active;
            }
            else if (IsTimedOut(currentTime))
            {
                return OfferState.expired;
            }

            return OfferState.somethingWrong;
        }

        /// <summary>
        /// Inactive when no newer start is scheduled and the last run has finished; for example,
        /// start 100, next 100 and finished 150 give true.
        /// </summary>
        public bool IsInactive(int currentTime)
        {
            int startTime = StartTime;
            int finishedTime = FinishedTime;
            int nextStartTime = NextStartTime;

            bool result = startTime >= nextStartTime && finishedTime >= startTime;

            return result;
        }

        /// <summary>
        /// A start later than the last one is scheduled but its time has not come; for example,
        /// next 500, start 100 and current 400 give true, and from current 500 on,
        /// IsShouldBeStarted matches instead.
        /// </summary>
        public bool IsSoonToBeStarted(int currentTime)
        {
            int nextStartTime = NextStartTime;
            int startTime = StartTime;

            bool result = currentTime < nextStartTime && nextStartTime > startTime;
            
            return result;
        }

        public bool IsShouldBeStarted(int currentTime)
        {
            int nextStartTime = NextStartTime;
            int startTime = StartTime;

            bool result = currentTime >= nextStartTime && nextStartTime > startTime;

            return result;
        }

        /// <summary>
        /// Running means it started at or after the scheduled time, has not finished since that
        /// start, and has not reached expiry. For example, next 500, start 500, finished 0 and
        /// expiration 800 are active at 700 and timed out from 800 on.
        /// </summary>
        public bool IsActive(int currentTime)
        {
            int startTime = StartTime;
            int finishedTime = FinishedTime;
            int nextStartTime = NextStartTime;
            int expirationTime = ExpirationTime;

            bool result = startTime >= nextStartTime && currentTime < expirationTime && finishedTime < startTime;

            return result;
        }

        public bool IsTimedOut(int currentTime)
        {
            int startTime = StartTime;
            int finishedTime = FinishedTime;
            int nextStartTime = NextStartTime;
            int expirationTime = ExpirationTime;

            bool result = startTime >= nextStartTime && currentTime >= expirationTime && finishedTime < startTime;

            return result;
        }

        /// <summary>
        /// Scheduling a next start above StartTime moves an inactive offer into soonToBeStarted or
        /// shouldBeStarted, depending on the current time.
        /// </summary>
        public UDModification CreateOnBecameNextValidModification(int nextStartTimeStamp)
        {
            UDModification nextStartModification = UDModification.createUDModification(typeof(OfferModel), Model.Name,
                NEXT_START_TIME_FIELD_NAME, nextStartTimeStamp);

            return nextStartModification;
        }

        /// <summary>
        /// Starting sets the start time, sets expiration to start plus the model's duration, and
        /// adds 1 to the offered count as a delta; for example, start 1000 with duration 3600
        /// expires at 4600.
        /// </summary>
        public System.Collections.Generic.List<UDModification> CreateOnBecameActiveModifications(int startedTimeStamp)
        {
            const int TIMES_OFFERED_DELTA = 1;

            int expireTimeStamp = startedTimeStamp + (Model as OfferModel).duration;

            System.Collections.Generic.List<UDModification> modifications = new System.Collections.Generic.List<UDModification>()
            {
                UDModification.createUDModification(typeof(OfferModel), Model.Name, START_TIME_FIELD_NAME, startedTimeStamp),
                UDModification.createUDModification(typeof(OfferModel), Model.Name, EXPIRATION_TIME_FIELD_NAME, expireTimeStamp),
                UDModification.createUDModification(typeof(OfferModel), Model.Name, TIMES_OFFERED_FIELD_NAME, null, TIMES_OFFERED_DELTA),
            };

            return modifications;
        }

        /// <summary>
        /// A purchase finishes the run at the purchase time and adds 1 to the bought count. When
        /// that time is not earlier than the start time, the offer then reads as inactive.
        /// </summary>
        public System.Collections.Generic.List<UDModification> CreateBoughtModifications(int boughtTimeStamp)
        {
            const int TIMES_BOUGHT_DELTA = 1;

            System.Collections.Generic.List<UDModification> modifications = new System.Collections.Generic.List<UDModification>()
            {
                UDModification.createUDModification(typeof(OfferModel), Model.Name, FINISHED_TIME_FIELD_NAME, boughtTimeStamp),
                UDModification.createUDModification(typeof(OfferModel), Model.Name, TIMES_BOUGHT_FIELD_NAME, null, TIMES_BOUGHT_DELTA),
            };

            return modifications;
        }

        /// <summary>
        /// Expiry records the stored expiration time as the finish time, not the current time, so
        /// an offer that timed out at 800 and is handled at 900 still finishes at 800.
        /// </summary>
        public UDModification CreateExpiredModification()
        {
            int currentExpirationTime = ExpirationTime;
            UDModification modification = UDModification.createUDModification(typeof(OfferModel), Model.Name, FINISHED_TIME_FIELD_NAME, currentExpirationTime);

            return modification;
        }

        /// <summary>
        /// Writes the same finish field as a purchase or expiry, but with a caller-given time and
        /// no counter change.
        /// </summary>
        public UDModification CreateFinishedModification(int finishTimeStamp)
        {
            UDModification modification = UDModification.createUDModification(typeof(OfferModel), Model.Name, FINISHED_TIME_FIELD_NAME, finishTimeStamp);

            return modification;
        }

        /// <summary>
        /// Sets start, finish and expiration all to the scheduled next start, closing a planned run
        /// without opening it. Afterwards start equals next and finished equals start, which
        /// IsInactive accepts, and the offered count is not incremented.
        /// </summary>
        public System.Collections.Generic.List<UDModification> CreateFinishedPlannedModification()
        {
            int nextStartTime = NextStartTime;

            System.Collections.Generic.List<UDModification> modifications = new System.Collections.Generic.List<UDModification>()
            {
                UDModification.createUDModification(typeof(OfferModel), Model.Name, START_TIME_FIELD_NAME, nextStartTime),
                UDModification.createUDModification(typeof(OfferModel), Model.Name, FINISHED_TIME_FIELD_NAME, nextStartTime),
                UDModification.createUDModification(typeof(OfferModel), Model.Name, EXPIRATION_TIME_FIELD_NAME, nextStartTime),
            };

            return modifications;
        }
    }

    /// <summary>
    /// Link condition that compares the offer's not-bought count (offered minus bought) with a
    /// configured number, using one of six operator strings read from JSON.
    /// </summary>
    public class TimesOfferNotBoughtLinkCondition : OfferLinkCondition
    {
        public const string COMPARISON_OPERATION_KEY = "compOp";
        public const string TIMES_NOT_BOUGHT_KEY = "timesNotBought";

        public static readonly string[] FIELD_NAMES = new string[]{
            COMPARISON_OPERATION_KEY,
            TIMES_NOT_BOUGHT_KEY
        };

        public string comparisonOp;
        public int timesNotBought;

        public TimesOfferNotBoughtLinkCondition()
        {
        }

        /// <summary>
        /// Needs the OfferModel argument and fails without it. For example, compOp "&gt;=" with
        /// timesNotBought 2 passes when an offer shown 5 times was bought at most 3 times.
        /// </summary>
        public override bool CheckCondition(LinkConditionArgs args)
        {
            OfferModel offerModel = args.GetArg(LinkConditionArgs.OFFER_MODEL) as OfferModel;

            if (offerModel == null)
            {
                return false;
            }

            switch (comparisonOp)
            {
                case ">":
                    return (offerModel.UserData as OfferUserData).TimesNotBought > timesNotBought;

                case ">=":
                    return (offerModel.UserData as OfferUserData).TimesNotBought >= timesNotBought;

                case "==":
                    return (offerModel.UserData as OfferUserData).TimesNotBought == timesNotBought;

                case "!=":
                    return (offerModel.UserData as OfferUserData).TimesNotBought != timesNotBought;

                case "<":
                    return (offerModel.UserData as OfferUserData).TimesNotBought < timesNotBought;

                case "<=":
                    return (offerModel.UserData as OfferUserData).TimesNotBought <= timesNotBought;

                // Unrecognized operators, including a null one, are logged and fail the condition.
                default:
                    DebugConsole.Log("Uknown comparison operation: " + comparisonOp, LogType.Error);
                    return false;
            }
        }

        public override bool InitFromJson(Assets.modules.utils.Json.JSONNode json)
        {
            if (JsonParsableUtility.CheckJsonForFields(json, FIELD_NAMES) == false)
            {
                return false;
            }

            // Returns false only when CheckJsonForFields rejects the node; values are not
            // validated further, so an unknown operator shows up only in CheckCondition.
            comparisonOp = json[COMPARISON_OPERATION_KEY];
            timesNotBought = json[TIMES_NOT_BOUGHT_KEY].AsInt;

            return true;
        }

        public override Assets.modules.utils.Json.JSONNode ClassDataToJson()
        {
            Assets.modules.utils.Json.JSONNode json = new Assets.modules.utils.Json.JSONClass();

            json[COMPARISON_OPERATION_KEY] = comparisonOp;
            json[TIMES_NOT_BOUGHT_KEY].AsInt = timesNotBought;

            return json;
        }
    }
}
