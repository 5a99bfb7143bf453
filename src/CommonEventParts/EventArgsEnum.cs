/*
 * Analytics event argument keys with explicit integer values from 0 to 15. Because each value is
 * written out, reordering the lines keeps every key's number. A stored or sent number therefore
 * stays tied to its key.
 */
namespace CommonEventParts
{
    public enum EventArgsEnum
    {
        SUB_CATEGORY           = 0,
        RESULT                        = 1,
        DELAYED_ID                  = 2,
        FLOW_TYPE                     = 3,
        RESOURCE_CURRENCY = 4,
        AMOUNT                           = 5,
        ITEM_TYPE                      = 6,
        ITEM_ID                          = 7,
        MOD_NAME                      = 8,
        TRACK_PRICELESS      = 9,
        TRACK_EMPTY                 = 10,
        QUEST_NAME                    = 11,
        CATEGORY                        = 12,
        ISO_ACTION_EVENT_TYPE = 13,
        QUEST_ACTION_TYPE         = 14,
        ARG_1                              = 15,
    }
}
