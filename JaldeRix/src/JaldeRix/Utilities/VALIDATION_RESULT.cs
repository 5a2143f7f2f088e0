/*
 * Validation outcome codes: PASS is 0, and each failure kind has its own nonzero value.
 */
namespace JaldeRix.Utilities
{
    internal enum VALIDATION_RESULT
    {
        PASS = 0,
        FAIL_UNIQUE = 1,
        FAIL_UNCONFIGURED = 2,
        FAIL_MINOVERLAP = 3,
        FAIL_MULTIPLE_TOOL = 4,
        FAIL_POSITION = 5
    }
}
