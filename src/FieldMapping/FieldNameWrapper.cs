/*
 * Splits a field name into its first four characters plus the rest and offers checks on the name's
 * shape; AllChars holds the whole name in order.
 */
using System.Collections.Generic;

namespace Syrilix.SharePoint.UI.Administration.Lists.FieldMapping
{
	public class FieldNameWrapper
	{
		/// <summary>
		/// These stay '\0' when the name is shorter, so character tests on them return false, as
		/// for an empty name.
		/// </summary>
		public char FirstChar = default(char);
		public char SecondChar = default(char);
		public char ThirdChar = default(char);
		public char FourthChar = default(char);

		public List<char> OtherChars = new List<char>();

		public List<char> AllChars = new List<char>();

		public FieldNameWrapper(string value)
		{
			char[] charArr = value.ToCharArray();
			if (charArr.Length >= 1)
			{
				FirstChar = charArr[0];
				AllChars.Add(FirstChar);
			}
			if (charArr.Length >= 2)
			{
				SecondChar = charArr[1];
				AllChars.Add(SecondChar);
			}
			if (charArr.Length >= 3)
			{
				ThirdChar = charArr[2];
				AllChars.Add(ThirdChar);
			}
			if (charArr.Length >= 4)
			{
				FourthChar = charArr[3];
				AllChars.Add(FourthChar);
			}
			if (charArr.Length >= 5)
			{
				for (var i = 4; i < charArr.Length; i++)
				{
					OtherChars.Add(charArr[i]);
					AllChars.Add(charArr[i]);
				}
			}
		}

		

		public bool StartsWithDigit()
		{
			return char.IsDigit(FirstChar);
		}

		/// <summary>
		/// True only for letters followed by digits with nothing else, e.g. "ab12": lastLetter 1,
		/// firstDigit 2, difference 1; "abcd12" fails because lastLetter is 3.
		/// </summary>
		public bool EndsWithDigitsAndStartsWithOneToThreeLetters()
		{
			int firstDigit = 0;
			int lastLetter = -1;

			for (int i = 0; i < AllChars.Count; i++)
			{
				if (!char.IsLetter(AllChars[i]))
				{
					break;
				}
				lastLetter = i;
			}

			for (int i = AllChars.Count - 1; i >= 0; i--)
			{
				if (!char.IsDigit(AllChars[i]))
				{
					break;
				}
				firstDigit = i;
			}

			// Zero covers both "no trailing digits" and "digits start at index 0", so "abc" and
			// "12" both return false.
			if (firstDigit == 0)
			{
				return false;
			}

			if (lastLetter > 2)
			{
				return false;
			}

			return firstDigit - lastLetter == 1;
		}
	}
}
