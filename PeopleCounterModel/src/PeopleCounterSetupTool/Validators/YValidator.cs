/*
 * Y checks reuse the X rules by casting each X result to the Y enum, which holds because both
 * enums list the same members with the same values.
 */
using DorlaTia.BlackfinCore;

namespace PeopleCounterSetupTool.Validators
{
    /// <summary>
    /// Y follows the same rules as X (see XValidator).
    /// </summary>
    static class YValidator
    {
        public enum Y_VALIDATION_RESULT { PASS = 0, OK = PASS, WARNING, FAIL }

        public static Y_VALIDATION_RESULT ValidateY(LensType lens, short y)
        {
            return (Y_VALIDATION_RESULT)XValidator.ValidateX(lens, y);
        }

        public static Y_VALIDATION_RESULT ValidateY(VirtualBlackfin vbf, string text, out short y)
        {
            return (Y_VALIDATION_RESULT)XValidator.ValidateX(vbf, text, out y);
        }
    }
}
