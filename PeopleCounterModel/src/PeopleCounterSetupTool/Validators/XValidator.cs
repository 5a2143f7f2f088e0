using DorlaTia.BlackfinCore;

namespace PeopleCounterSetupTool.Validators
{
    /// <summary>
    /// X (and, through YValidator, Y) is a position in centimetres from the ground plane's corner:
    /// the FOV control draws the plane from 0 to its width in centimetres. Text that is not a
    /// short, or a negative position (off the plane), fails; any other position, 0 included,
    /// passes, as no position gives a warning. The lens is taken for the same shape as
    /// HeightValidator; the position rule does not depend on it.
    /// </summary>
    static class XValidator
    {
        // OK and PASS are one value: the counter-config page tests OK, the wizard tests PASS.
        public enum X_VALIDATION_RESULT { PASS = 0, OK = PASS, WARNING, FAIL }

        public static X_VALIDATION_RESULT ValidateX(LensType lens, short x)
        {
            if (x < 0)
            {
                return X_VALIDATION_RESULT.FAIL;
            }
            return X_VALIDATION_RESULT.PASS;
        }

        public static X_VALIDATION_RESULT ValidateX(VirtualBlackfin vbf, string text, out short x)
        {
            if (!short.TryParse(text, out x))
            {
                return X_VALIDATION_RESULT.FAIL;
            }
            return ValidateX(vbf.FlashTable.Lens, x);
        }
    }
}
