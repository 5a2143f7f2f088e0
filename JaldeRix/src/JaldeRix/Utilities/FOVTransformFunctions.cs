/*
 * Estimates how wide an area a counter covers at a given mounting height, lens angle and coverage
 * type. RangePerCounter takes centimetres and converts them to metres. For Typical and Minimum
 * coverage it applies a straight-line formula in height; for Maximum it calls CalculateMaxFOV. It
 * then turns the metre result back into whole centimetres. CalculateMaxFOV keeps no state and
 * works in metres, and each lens branch repeats the same steps with its own constants.
 */
using System;
using System.Linq;

namespace JaldeRix.Utilities
{
    static class FOVTransformFunctions
    {
        #region Static Functions

        /// <summary>
        /// Approximate fov from mounting height.
        /// </summary>
        /// <param name="mountingHeightCM"> Mounting height in Centimeters</param>
        /// <param name="lensAngle"> The lens angle</param>
        /// <param name="coverageType"> The coverage type</param>
        /// <returns> Cylinder size in Centimeters</returns>
        public static int RangePerCounter(int mountingHeightCM, LensAngle lensAngle, CoverageType coverageType)
        {
            // fov stays 0 when the lens or coverage value matches no branch, so such input returns
            // 0 rather than failing.
            float fov = 0, heightM = mountingHeightCM / 100.0f;

            if (lensAngle == LensAngle.Degrees60)
            {
                if (coverageType == CoverageType.Maximum)
                {
                    fov = CalculateMaxFOV(heightM, lensAngle);
                }
                else if (coverageType == CoverageType.Typical)
                {
                    // Typical and Minimum share the slope for this lens and differ only in their
                    // offset, so Minimum is about 0.19 m smaller at any height.
                    fov = 0.98f * heightM - .18f;
                }
                else if (coverageType == CoverageType.Minimum)
                {
                    fov = 0.98f * heightM - .37f;
                }
            }
            else if (lensAngle == LensAngle.Degrees50)
            {
                if (coverageType == CoverageType.Maximum)
                {
                    fov = CalculateMaxFOV(heightM, lensAngle);
                }
                else if (coverageType == CoverageType.Typical)
                {
                    fov = 0.8f * heightM - .21f;
                }
                else if (coverageType == CoverageType.Minimum)
                {
                    fov = 0.8f * heightM - .39f;
                }
            }
            else if (lensAngle == LensAngle.Degrees40)
            {
                if (coverageType == CoverageType.Maximum)
                {
                    fov = CalculateMaxFOV(heightM, lensAngle);
                }
                else if (coverageType == CoverageType.Typical)
                {
                    fov = 0.62f * heightM - .16f;
                }
                else if (coverageType == CoverageType.Minimum)
                {
                    // Example at 200 cm: 0.62 * 2.0 - 0.32 = 0.92 m, which the return turns into
                    // 92 cm.
                    fov = 0.62f * heightM - .32f;
                }
            }

            // Rounds half away from zero, because the int cast truncates toward zero. 0.92 m gives
            // 92.5, which becomes 92. For 60 degrees Minimum at 30 cm, -0.076 m gives -8.1, which
            // becomes -8. A negative width is returned as it is.
            return (int)(fov * 100.0f + ((fov < 0) ? -0.5f : 0.5f));
        }

        /// <summary>
        /// returns the maximum fov (m) based on a mounting height (m)
        /// </summary>
        /// <param name="mountingHeight"></param>
        /// <param name="lensAngle"></param>
        /// <returns></returns>
        static public float CalculateMaxFOV(float mountingHeight, LensAngle lensAngle)
        {
            const float MIN_MOUNTING_HEIGHT = 0.95f;
            const float COUNTERZONE = 0.8f;

            const float LENS_FACTOR_60 = 0.5674302f;
            const float LENS_FACTOR_50 = 0.46242774f;
            const float LENS_FACTOR_40 = 0.36409247f;

            float RA;
            float ANGLE_PER_PIXEL;
            float VIDEOHALFWIDTH = 8.0f;
            float ZONEEDGE, MIN_ZONEEDGE, CURRENTTANGENT;
            float fov_result = 0.0f;

            if (VIDEOHALFWIDTH < 0.000001f) return 0.0f;

            // Set based on Lens Angle
            if (lensAngle == LensAngle.Degrees60)
            {
                RA = 11.0f;
                // Does not depend on height: the VIDEOHALFWIDTH factors cancel, leaving tan(8 /
                // RA) / 0.095.
                ANGLE_PER_PIXEL = VIDEOHALFWIDTH * (float)Math.Tan(VIDEOHALFWIDTH / RA) / (0.095f * VIDEOHALFWIDTH);
                
                // ZONEEDGE is the height above 0.95 m. The CURRENTTANGENT denominator ZONEEDGE² -
                // 0.64 changes sign near a height of 1.75 m. Close to that height the float
                // division gives very large or infinite values instead of throwing.
                ZONEEDGE = (((float)mountingHeight) - MIN_MOUNTING_HEIGHT);
                CURRENTTANGENT = (float)(8f * ZONEEDGE) / (LENS_FACTOR_60 * (ZONEEDGE * ZONEEDGE - (COUNTERZONE * COUNTERZONE)));
                MIN_ZONEEDGE = 8.0f / (mountingHeight * LENS_FACTOR_60);
                // RA is reused here as the switch-over threshold. Above it the result is measured
                // against MIN_ZONEEDGE; otherwise it is measured against CURRENTTANGENT.
                RA = CURRENTTANGENT * 2.0f / (CURRENTTANGENT - MIN_ZONEEDGE);
                if (ANGLE_PER_PIXEL > RA)
                {
                    fov_result = ((float)ANGLE_PER_PIXEL - 2.0f) / MIN_ZONEEDGE;
                }
                else
                {
                    fov_result = ANGLE_PER_PIXEL / CURRENTTANGENT;
                }
                fov_result = (fov_result * 2.0f);
            }
            else if (lensAngle == LensAngle.Degrees50)
            {
                RA = 12.0f;
                ANGLE_PER_PIXEL = VIDEOHALFWIDTH * (float)Math.Tan(VIDEOHALFWIDTH / RA) / (0.083333336f * VIDEOHALFWIDTH);

                ZONEEDGE = (((float)mountingHeight) - MIN_MOUNTING_HEIGHT);
                CURRENTTANGENT = (float)(8f * ZONEEDGE) / (LENS_FACTOR_50 * (ZONEEDGE * ZONEEDGE - (COUNTERZONE * COUNTERZONE)));
                MIN_ZONEEDGE = 8.0f / (mountingHeight * LENS_FACTOR_50);
                RA = CURRENTTANGENT * 2.0f / (CURRENTTANGENT - MIN_ZONEEDGE);
                if (ANGLE_PER_PIXEL > RA)
                {
                    fov_result = ((float)ANGLE_PER_PIXEL - 2.0f) / MIN_ZONEEDGE;
                }
                else
                {
                    fov_result = ANGLE_PER_PIXEL / CURRENTTANGENT;
                }
                fov_result = (fov_result * 2.0f);
            }
            else if (lensAngle == LensAngle.Degrees40)
            {
                RA = 14.1908f;
                ANGLE_PER_PIXEL = VIDEOHALFWIDTH * (float)Math.Tan(VIDEOHALFWIDTH / RA) / (0.070468195f * VIDEOHALFWIDTH);

                ZONEEDGE = (((float)mountingHeight) - MIN_MOUNTING_HEIGHT);
                CURRENTTANGENT = (float)(8f * ZONEEDGE) / (LENS_FACTOR_40 * (ZONEEDGE * ZONEEDGE - (COUNTERZONE * COUNTERZONE)));
                MIN_ZONEEDGE = 8.0f / (mountingHeight * LENS_FACTOR_40);
                // The 40-degree branch uses 1.625 where the other lenses use 2.0, both in this
                // threshold and in the subtraction below.
                RA = CURRENTTANGENT * 1.625f / (CURRENTTANGENT - MIN_ZONEEDGE);
                if (ANGLE_PER_PIXEL > RA)
                {
                    fov_result = ((float)ANGLE_PER_PIXEL - 1.625f) / MIN_ZONEEDGE;
                }
                else
                {
                    fov_result = ANGLE_PER_PIXEL / CURRENTTANGENT;
                }
                fov_result = (fov_result * 2.0f);
            }
            else
            {
                // Reached only for LensAngle values outside the three named members, such as a
                // cast integer. RangePerCounter never gets here, because it calls this only from
                // matching branches.
                throw new NotSupportedException("FOV requested is not currently supported");
            }

            return fov_result;
        }

        #endregion

        /// <summary>
        /// Each member's value equals its angle in degrees, so casting to int gives the angle.
        /// </summary>
        public enum LensAngle
        {
            Degrees40 = 40,
            Degrees50 = 50,
            Degrees60 = 60
        }

        /// <summary>
        /// Typical is 0, so it is also the default value of any uninitialised CoverageType.
        /// </summary>
        public enum CoverageType
        {
            Typical = 0,
            Minimum,
            Maximum
        }
    }
}
