/*
 * Collects annotation constants as nested enums inside a static class, so callers name them as
 * LFSOEnums.Box_Style, LFSOEnums.Line_Style and so on. None is marked with Flags, and each holds
 * sequential values from 0, so one value is picked at a time.
 */
namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Annotation constants.
    /// </summary>
    public static class LFSOEnums
    {
        /// <summary>
        /// Corner shapes of a box.
        /// </summary>
        public enum Box_Style
        {
            /// <summary>
            /// Casting a stored int such as 2 gives BOX_STYLE_ROUNDED_RECTANGLE; an int outside 0
            /// to 2 still casts without error but matches no member.
            /// </summary>
            BOX_STYLE_RECTANGLE = 0,
            BOX_STYLE_ELLIPSE = 1,
            BOX_STYLE_ROUNDED_RECTANGLE = 2,
        }

        /// <summary>
        /// Text directions.
        /// </summary>
        public enum Direction
        {
            LEFT_TO_RIGHT = 0,
            RIGHT_TO_LEFT = 1,
            TOP_TO_BOTTOM = 2,
            BOTTOM_TO_TOP = 3,
        }

        /// <summary>
        /// Fill styles.
        /// </summary>
        public enum Fill_Style
        {
            /// <summary>
            /// FILL_STYLE_NONE equals 0, the value an unset int field already holds.
            /// </summary>
            FILL_STYLE_NONE = 0,
            FILL_STYLE_SOLID = 1,
        }

        /// <summary>
        /// Line endings.
        /// </summary>
        public enum Line_Ending
        {
            ENDING_NONE = 0,
            ENDING_OPEN = 1,
            ENDING_CLOSED = 2,
            ENDING_OPEN_REVERSED = 3,
            ENDING_CLOSED_REVERSED = 4,
            ENDING_BUTT = 5,
            ENDING_DIAMOND = 6,
            ENDING_ROUND = 7,
            ENDING_SQUARE = 8,
            ENDING_SLASH = 9,
        }

        /// <summary>
        /// Line styles.
        /// </summary>
        public enum Line_Style
        {
            /// <summary>
            /// Values run 0 to 8 with no gaps, so a range check against 0 and 8 covers every
            /// member.
            /// </summary>
            STYLE_SOLID = 0,
            STYLE_DASHED_1 = 1,
            STYLE_DASHED_2 = 2,
            STYLE_DASHED_3 = 3,
            STYLE_DASHED_4 = 4,
            STYLE_DASHED_5 = 5,
            STYLE_DASHED_6 = 6,
            STYLE_CLOUD_1 = 7,
            STYLE_CLOUD_2 = 8,
        }
    }
}
