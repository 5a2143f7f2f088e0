using DorlaTia.BlackfinCore;
using JaldeRix.Utilities;

namespace PeopleCounterSetupTool.Validators
{
    /// <summary>
    /// Heights are mounting heights in centimetres, stored as they are entered. Text that is not a
    /// short, a height of 0 or less (the flash table reads -1 for a missing entry), or a height at
    /// which the lens's minimum coverage (FOVTransformFunctions.RangePerCounter) covers no floor
    /// fails. A height below the minimum mounting height of FOVTransformFunctions.CalculateMaxFOV
    /// (0.95 m) gives a warning and is still stored. Lenses without an FOV model (20° and 90°) get
    /// only the height rules.
    /// </summary>
    static class HeightValidator
    {
        // OK and PASS are one value: the counter-config page tests OK, the wizard tests PASS.
        public enum HEIGHT_VALIDATION_RESULT { PASS = 0, OK = PASS, WARNING, FAIL }

        public const short MinMountingHeight = 95;

        public static HEIGHT_VALIDATION_RESULT ValidateHeight(LensType lens, short height)
        {
            if (height <= 0)
            {
                return HEIGHT_VALIDATION_RESULT.FAIL;
            }
            FOVTransformFunctions.LensAngle angle;
            switch (lens)
            {
                case LensType.TRK_LENS_60: angle = FOVTransformFunctions.LensAngle.Degrees60; break;
                case LensType.TRK_LENS_50: angle = FOVTransformFunctions.LensAngle.Degrees50; break;
                case LensType.TRK_LENS_40: angle = FOVTransformFunctions.LensAngle.Degrees40; break;
                default: angle = 0; break;
            }
            if (angle != 0 && FOVTransformFunctions.RangePerCounter(height, angle, FOVTransformFunctions.CoverageType.Minimum) <= 0)
            {
                return HEIGHT_VALIDATION_RESULT.FAIL;
            }
            return height < MinMountingHeight ? HEIGHT_VALIDATION_RESULT.WARNING : HEIGHT_VALIDATION_RESULT.PASS;
        }

        public static HEIGHT_VALIDATION_RESULT ValidateHeight(VirtualBlackfin vbf, string text, out short height)
        {
            if (!short.TryParse(text, out height))
            {
                return HEIGHT_VALIDATION_RESULT.FAIL;
            }
            return ValidateHeight(vbf.FlashTable.Lens, height);
        }
    }
}
