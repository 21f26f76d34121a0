/*
 * Appends an int's decimal digits to a StringBuilder without creating a string. It fills a shared
 * 11-char buffer from its end, sign last, then appends that tail.
 */
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
	public static class StringBuilderExtensions
	{
		private static char[] numberBuffer = new char[11];

		public static StringBuilder AppendNumber(this StringBuilder sb, int number)
		{
			bool isNegative = number < 0;
			if (isNegative)
				number = -number;

			var i = numberBuffer.Length;

			do
			{
				numberBuffer[--i] = (char)((number % 10) + '0');
				number /= 10;
			}
			while (number > 0);

			if (isNegative)
				numberBuffer[--i] = '-';

			sb.Append(numberBuffer, i, numberBuffer.Length - i);

			return sb;
		}
	}
}
