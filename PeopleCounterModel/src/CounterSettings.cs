/*
 * Declares the counter-type and count-mode choices used by counter settings.
 */
namespace PeopleCounterModel
{
    public enum AvailableCounterTypes
    {
        BASIC_LINE,
        BASIC_EXTERNAL,
        SEQUENTIAL,
        ALTERNATIVE,
        SUMMATION,
        CUSTOM,
        /// <summary>
        /// RelayModel builds no relay counter entry for counters of this type.
        /// </summary>
        DISABLED,
    };

    public enum CountMode
    {
        IMMEDIATE,
        IMMEDIATE_ANTI_DITHER,
        DEFERRED,
        DEFERRED_COUNT_U_TURNS,
        DEFERRED_ONLY_COUNT_U_TURNS,
        NOT_SET
    };
}
