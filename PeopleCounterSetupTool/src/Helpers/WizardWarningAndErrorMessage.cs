/*
 * Static helpers that turn a WorldValidator.VALIDATION_RESULT and the unit IDs it involves into
 * one localized message string, built from the resource strings in
 * Translations.Resources.Translations. The overloads differ by how the units are given: none, a
 * list, one, two, or a list of groups. Each method switches on the result and fills in text only
 * for the cases it handles. Any other result returns an empty string, so callers can tell "no
 * message" from a real one. The methods keep no state and can be called in any order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using PeopleCounterSetupTool.Validators;
using Translations;
namespace PeopleCounterSetupTool.Helpers
{
    /// <summary>
    /// Holds no fields. Every member is static and returns a new string built from its arguments.
    /// </summary>
    class WizardWarningAndErrorMessage
    {
        #region Methods

        /// <summary>
        /// Handles only FAIL_UNCONFIGURED, which needs no unit number. Any other result yields an
        /// empty string.
        /// </summary>
        public static string MessageWithNoUnits(WorldValidator.VALIDATION_RESULT Problem)
        {
            string strMessage = "";

            switch (Problem)
            {

                case (WorldValidator.VALIDATION_RESULT.FAIL_UNCONFIGURED):
                    strMessage = Translations.Resources.Translations.RULE_FAIL_127;
                    break;
            }
            return strMessage;

        }

        /// <summary>
        /// Helper to warning and error messages for warnings within and error within one set of units
        /// </summary>
        /// <returns>string</returns>
        public static string MessageWithNoUnits(WorldValidator.VALIDATION_RESULT Problem, List<byte> Units)
        {
            string strMessage = "";

            // An empty Units list skips the switch entirely, so the result is an empty string
            // whatever Problem is.
            if (Units.Count > 0)
            {


                switch (Problem)
                {
                    case (WorldValidator.VALIDATION_RESULT.WARNING_SEPERATION):
                        StringBuilder sb = new StringBuilder();
                        // The plural resource text is used for two or more units and the singular
                        // one for exactly one. A single space always follows before the IDs.
                        if (Units.Count > 1)
                        {
                            sb.Append(Translations.Resources.Translations.VALIDATION_WARNING_SEPARATIONS);
                        }
                        else if (Units.Count == 1)
                        {
                            sb.Append(Translations.Resources.Translations.VALIDATION_WARNING_SEPARATION);
                        }
                        sb.Append(" ");

                        int count = 0;
                        foreach (byte item in Units)
                        {
                            sb.Append(item.ToString());
                            // The pre-increment counts the item just written. The separator is
                            // added after every item except the last. For example, units [3, 7]
                            // give the plural text followed by "3, 7".
                            if (++count != Units.Count)
                            {
                                sb.Append(", ");
                            }
                        }
                        strMessage = sb.ToString();
                        break;
                }
            }
            return strMessage;
        }


        /// <summary>
        /// Helper to all messages for errors and warnings in worldVailidator class
        /// </summary>
        /// <returns>string</returns>
        public static string MessageWithOneUnit(WorldValidator.VALIDATION_RESULT Problem, byte Unit1)
        {
            string strMessage = "";

            switch (Problem)
            {
                case (WorldValidator.VALIDATION_RESULT.FAIL_UNIQUE):
                    // Each case joins its resource text, a space, and the unit number, giving for
                    // example the FAIL_X text followed by " 4" for unit 4.
                    strMessage = Translations.Resources.Translations.VALIDATION_FAIL_UNIQUE + " " + Unit1.ToString();
                    break;
                case (WorldValidator.VALIDATION_RESULT.FAIL_X):
                    strMessage = Translations.Resources.Translations.VALIDATION_FAIL_X + " " + Unit1.ToString();
                    break;
                case (WorldValidator.VALIDATION_RESULT.FAIL_Y):
                    strMessage = Translations.Resources.Translations.VALIDATION_FAIL_Y + " " + Unit1.ToString();
                    break;
                case (WorldValidator.VALIDATION_RESULT.FAIL_HEIGHT):
                    strMessage = Translations.Resources.Translations.VALIDATION_FAIL_HEIGHT + " " + Unit1.ToString();
                    break;

                case (WorldValidator.VALIDATION_RESULT.WARNING_HEIGHT):
                    strMessage = Translations.Resources.Translations.VALIDATION_WARNING_HEIGHT + " " + Unit1.ToString();
                    break;
                case (WorldValidator.VALIDATION_RESULT.WARNING_SEPERATION):
                    strMessage = Translations.Resources.Translations.VALIDATION_WARNING_SEPARATION + " " + Unit1.ToString();
                    break;

                // These results are accepted but produce an empty string, the same as a result
                // that matches no case.
                case (WorldValidator.VALIDATION_RESULT.FAIL_UNCONFIGURED):
                    break;

                case (WorldValidator.VALIDATION_RESULT.FAIL_MINOVERLAP):
                    break;

                case (WorldValidator.VALIDATION_RESULT.WARNING_MAXOVERLAP):
                    break;

            }
            return strMessage;
        }


        /// <summary>
        /// Helper to display warning and error messages for errors and warnings with 2 units
        /// </summary>
        public static string MessageWithTwoUnits(WorldValidator.VALIDATION_RESULT Problem, byte Unit1, byte Unit2)
        {
            string strMessage = "";

            switch (Problem)
            {
                case (WorldValidator.VALIDATION_RESULT.FAIL_MINOVERLAP):
                    // The overlap failure joins both units with the localized "and" word. The
                    // max-overlap and separation warnings join them with a comma instead.
                    strMessage = Translations.Resources.Translations.VALIDATION_FAIL_OVERLAP + " " + Unit1.ToString() + " " + Translations.Resources.Translations.VALIDATION_AND + " " + Unit2.ToString();
                    break;
                case (WorldValidator.VALIDATION_RESULT.WARNING_MAXOVERLAP):
                    strMessage = Translations.Resources.Translations.VALIDATION_WARNING_MAXOVERLAP + " " + Unit1.ToString() + ", " + Unit2.ToString();
                    break;
                case (WorldValidator.VALIDATION_RESULT.WARNING_SEPERATION):
                    strMessage = Translations.Resources.Translations.VALIDATION_WARNING_SEPARATIONS + " " + Unit1.ToString() + ", " + Unit2.ToString();
                    break;
            }
            return strMessage;

        }


        /// <summary>
        /// Helper to display warning and error messages for errors and warnings with a grouping of units (list of lists)
        /// </summary>
        public static string MessageWithGrouping(WorldValidator.VALIDATION_RESULT Problem, List<List<byte>> groups)
        {
            string strMessage = "";
            StringBuilder sb = new StringBuilder();
            // Each group is written as braces around comma-separated IDs and followed by ", ". For
            // example, [[1,2],[5]] gives "{1, 2}, {5}, ", and an empty inner group gives "{}".
            foreach (var group in groups)
            {
                sb.Append("{");
                for (int i = 0; i < group.Count(); i++)
                {
                    sb.Append(group[i].ToString());
                    if (i != group.Count() - 1)
                    {
                        sb.Append(", ");
                    }

                }
                sb.Append("}, ");
            }
            // Removes only the comma of the final ", ", so a trailing space remains. In the
            // example this leaves "{1, 2}, {5} ", and the message then has two spaces before the
            // IDENT text. If groups is empty, the builder is empty and this call throws
            // ArgumentOutOfRangeException.
            sb.Remove(sb.Length - 2, 1);

            switch (Problem)
            {
                // Only WARNING_GAP produces text here. The group string is still built for every
                // other result, but those results return an empty string.
                case (WorldValidator.VALIDATION_RESULT.WARNING_GAP):
                    strMessage = Translations.Resources.Translations.VALIDATION_WARNING_GAP + " " + sb.ToString() + " " + Translations.Resources.Translations.VALIDATION_WARNING_IDENT;
                    break;
            }
            return strMessage;
        }


        #endregion
    }
}
