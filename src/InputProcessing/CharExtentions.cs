/*
 * Char extension predicates for identifier-like scanning, two of which count the underscore as a
 * letter.
 */
namespace MelnoTec.SpellSharp.InputProcessing
{
    public static class CharExtentions
    {
        public const char underScoreChar = '_';


        /// <summary>
        /// IsNumber also accepts non-decimal numerals such as superscripts, unlike the
        /// IsLetterOrDigit used below.
        /// </summary>
        public static bool IsLetterOrNumber(this char character)
        {
            return char.IsLetter(character) || char.IsNumber(character);
        }


        public static bool IsUnderScoreOrLetter(this char character)
        {
            return character == underScoreChar || char.IsLetter(character);
        }


        public static bool IsUnderScoreOrLetterOrDigit(this char character)
        {
            return character == underScoreChar || char.IsLetterOrDigit(character);
        }
    }
}
