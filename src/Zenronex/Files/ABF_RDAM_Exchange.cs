using System;
using System.Diagnostics.CodeAnalysis;

namespace Zenronex.Files
{
	public static class ABF_RDAM_Exchange
	{
		/// <summary>
		/// Converts from a <see cref="uint"/> value that represents the number of an MS level to a <see cref="ABFMsLevel"/> value.
		/// </summary>
		public static ABFMsLevel ToABF(this uint msLevelNum)
		{
            // Only levels 0 and 1 map to ABFMsLevel. MS2 or higher throws.
            if (msLevelNum == 1) {
				return ABFMsLevel.MS1Only;
			}
            if (msLevelNum == 0) {
                return ABFMsLevel.NoSelection;
            }
            throw new InvalidCastException("Unable to get ABFMsLevel for MS2 or more");
		}
		
		/// <summary>
		/// Converts from a <see cref="ABFMsLevel"/> value to a <see cref="uint"/> value.
		/// </summary>
		public static uint FromABF(this ABFMsLevel msLevel)
		{
            if (msLevel == ABFMsLevel.MS1Only) {
                return 1;
            }
            // Every value other than MS1Only maps to 0.
            return 0; // NoSelection
		}

		/// <summary>
		/// Converts from a <see cref="char"/> value that represents a polarity of a MS mode to a <see cref="ABFMsPolarity"/> value.
		/// </summary>
		public static ABFMsPolarity ToABF(this char polarityChar)
		{
            switch (polarityChar) {
                case '-':
                    return ABFMsPolarity.Negative;
                case '+':
                    return ABFMsPolarity.Positive;
                // A NUL char means no polarity; any other char besides '+' and '-' throws.
                case '\0':
                    return ABFMsPolarity.NC;
                default:
                    throw new InvalidCastException("Invalid polarity char");
            }
		}

		/// <summary>
		/// Converts from a <see cref="char"/> value that represents a polarity of a MS mode to a <see cref="Telrarel.RDAM.MsPolarity"/> value.
		/// </summary>
		public static Telrarel.RDAM.MsPolarity ToMsPolarity(this char polarityChar)
		{
			// The cast maps by numeric value, so both enums are assumed to use the same numbers.
			return (Telrarel.RDAM.MsPolarity)ToABF(polarityChar);
		}

		/// <summary>
		/// Converts from a <see cref="ABFMsPolarity"/> value to a <see cref="char"/> value.
		/// </summary>
		public static char FromABF(this ABFMsPolarity polarity)
		{
            switch (polarity) {
                case ABFMsPolarity.Negative:
                    return '-';

                case ABFMsPolarity.Positive:
                    return '+';

                // NC and any other value become '\0', which ToABF maps back to NC.
                default:
                    return '\0';
            }
		}

		/// <summary>
		/// Converts from a <see cref="Telrarel.RDAM.MsPolarity"/> value to a <see cref="char"/> value.
		/// </summary>
		public static char FromMsPolarity(this Telrarel.RDAM.MsPolarity polarity)
		{
			return FromABF((ABFMsPolarity)polarity);
		}
	}
}
