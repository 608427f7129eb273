using System;
using System.Globalization;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Number formatting and text measuring for labels. ToDigitNumber is also called as an
	/// extension (count.ToDigitNumber()).
	/// </summary>
	public static class PureTextHelper
	{
		/// <summary>
		/// Thousands are grouped with a space and fractions use a point, whatever the device
		/// culture: 1234567 gives "1 234 567", 1234.5 gives "1 234.5".
		/// </summary>
		private static readonly NumberFormatInfo s_digitFormat = new NumberFormatInfo
		{
			NumberGroupSeparator = " ",
			NumberDecimalSeparator = ".",
			NegativeSign = "-"
		};

		public static string ToDigitNumber(this int in_value)
		{
			return in_value.ToString("#,0", s_digitFormat);
		}

		/// <summary>
		/// Keeps up to two decimals, dropping trailing zeros (2.50 gives "2.5").
		/// </summary>
		public static string ToDigitNumber(this float in_value)
		{
			return in_value.ToString("#,0.##", s_digitFormat);
		}

		/// <summary>
		/// Re-formats a number written as text; text that is not a number comes back unchanged.
		/// </summary>
		public static string ToDigitNumber(this string in_value)
		{
			if (string.IsNullOrEmpty(in_value))
			{
				return in_value;
			}
			long whole;
			if (long.TryParse(in_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
			{
				return whole.ToString("#,0", s_digitFormat);
			}
			double fraction;
			if (double.TryParse(in_value, NumberStyles.Float, CultureInfo.InvariantCulture, out fraction))
			{
				return fraction.ToString("#,0.##", s_digitFormat);
			}
			return in_value;
		}

		public static float GetTextWidth(PureFXFLabelWidget in_label)
		{
			return in_label.GetTextWidth();
		}

		/// <summary>
		/// Width of an ex2D sprite font's text.
		/// </summary>
		public static float GetTextWidth(exSpriteFont in_font)
		{
			return in_font.Size.x;
		}

		public static float TextHeight(PureFXFLabelWidget in_label)
		{
			return in_label.GetTextHeight();
		}

		/// <summary>
		/// Sets the label's font size back to the given size, then lowers it one point at a time
		/// until the text fits the label's width on one line (or the size reaches 1).
		/// </summary>
		public static void DecreaseFontSizeValueToFillOneLineTextInFxfWidgetWidth(PureFXFLabelWidget in_label, int in_fontSize)
		{
			FXF_Text text = in_label.GetFXFText();
			if (text == null)
			{
				return;
			}
			int fontSize = in_fontSize;
			text.FontSize = fontSize;
			while (fontSize > 1 && in_label.GetTextWidth() > in_label.Transform.Width)
			{
				--fontSize;
				text.FontSize = fontSize;
			}
		}
	}
}
