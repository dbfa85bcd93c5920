using System;

namespace LorsaRix.MelveRio
{
	/// <summary>
	/// Represents a class that implements the Damerau-Levenstein metric.
	/// The score rows are shared by an instance, so an instance should
	/// not be used by several threads at once.
	/// Ported to csharp from existing open source implementations.
	/// </summary>
	public class DamerauLevensteinMetric
	{
		int[] currentRow;
		int[] previousRow;
		int[] transpositionRow;
		int savedLength;
		bool ignoreCaseForSaved;
		string saved = "";

		/// <summary>
		/// Initializes rows to hold score values. This
		/// assumes that strings with length less than #maxLength is compared.
		/// Pass greater values as maxLength if longer strings need to be used.
		/// </summary>
		/// <param name="maxLength">maximum input string length</param>
		public DamerauLevensteinMetric(int maxLength = 255)
		{
			currentRow = new int[maxLength + 1];
			previousRow = new int[maxLength + 1];
			transpositionRow = new int[maxLength + 1];
		}

		/// <summary>
		/// Sets a string to be used for comparissions as the "saved"
		/// string for state comparissions. If ignore case is true
		/// comparisions will not check case.
		/// </summary>
		/// <param name="s">saved string</param>
		/// <param name="ignoreCase">true to turn off case checking</param>
		public void SetSaved(string s, bool ignoreCase = false)
		{
			ignoreCaseForSaved = ignoreCase;
			if (string.IsNullOrEmpty(s))
			{
				saved = "";
				savedLength = 0;
			}
			else
			{
				saved = ignoreCase ? s.ToLowerInvariant() : s;
				savedLength = saved.Length;
			}
		}

		/// <summary>
		/// Implements the actual algorithm.
		/// </summary>
		/// <param name="first">first string to use</param>
		/// <param name="second">second string to use</param>
		/// <param name="firstLength">precalculated length of first</param>
		/// <param name="secondLength">precalculated length of second</param>
		/// <returns>score not less than 0. Lower scores indicate similar
		/// and 0 indicates identical</returns>
		private int GetDistance(string first, string second, int firstLength, int secondLength)
		{
			if (firstLength >= currentRow.Length)
			{
				currentRow = new int[firstLength + 1];
				previousRow = new int[firstLength + 1];
				transpositionRow = new int[firstLength + 1];
			}

			for (var j = 0; j <= firstLength; j++)
				previousRow[j] = j;
			char lastSecondCh = default;
			for (var i = 1; i <= secondLength; i++)
			{
				var secondI = second[i - 1];
				currentRow[0] = i;
				var from = Math.Max(i - secondLength - 1, 1);
				var to = Math.Min(i + secondLength + 1, firstLength);
				char lastFirstCh = default;
				for (var j = from; j <= to; j++)
				{
					var firstJ = first[j - 1];
					var cost = firstJ == secondI ? 0 : 1;
					var newVal = Math.Min(
						Math.Min(currentRow[j - 1] + 1, previousRow[j] + 1), previousRow[j - 1] + cost
					);
					if (firstJ == lastSecondCh && secondI == lastFirstCh)
					{
						newVal = Math.Min(newVal, transpositionRow[j - 2] + cost);
					}
					currentRow[j] = newVal;
					lastFirstCh = firstJ;
				}
				lastSecondCh = secondI;
				var tmp = transpositionRow;
				transpositionRow = previousRow;
				previousRow = currentRow;
				currentRow = tmp;
			}
			return previousRow[firstLength];
		}


		/// <summary>
		/// Performs a comparisions beetween two strings
		/// </summary>
		/// <param name="first">first string to compare</param>
		/// <param name="second">second string to compare</param>
		/// <param name="ignoreCase">if true check will be 
		/// case-insensitive</param>
		/// <returns>score not less than 0. Lower scores indicate similar
		/// and 0 indicates identical</returns>
		public int GetDistance(string first, string second, bool ignoreCase = false)
		{
			var firstEmpty = string.IsNullOrEmpty(first);
			var secondEmpty = string.IsNullOrEmpty(second);
			if (firstEmpty)
			{
				if (secondEmpty) return 0;
				return second.Length;
			}
			if (secondEmpty)
			{
				return first.Length;
			}
			var comparer = ignoreCase
				? StringComparer.OrdinalIgnoreCase
				: StringComparer.Ordinal;
			if (comparer.Equals(first, second))
			{
				return 0;
			}
			var firstLength = first.Length;
			var secondLength = second.Length;
			if (firstLength > secondLength)
			{
				return GetDistance(
						ignoreCase ? second.ToLowerInvariant() : second,
						ignoreCase ? first.ToLowerInvariant() : first,
						// swap strings
						secondLength,
						firstLength
				);
			}
			return GetDistance(
					ignoreCase ? first.ToLowerInvariant() : first,
					ignoreCase ? second.ToLowerInvariant() : second,
					firstLength,
					secondLength
			);
		}

		/// <summary>
		/// Calculates the distance score relative to the length of the
		/// shorter string. Smaller scores indicate closer strings.
		/// </summary>
		/// <param name="first">first string to compare</param>
		/// <param name="second">second string to compare</param>
		/// <param name="ignoreCase">if true checks will be case-insensitive</param>
		/// <returns>non-negative double that describes the distance of two
		/// strings, double.MaxValue if only one of them is empty</returns>
		public double GetRelativeDistance(string first, string second, bool ignoreCase = false)
		{
			var firstEmpty = string.IsNullOrEmpty(first);
			var secondEmpty = string.IsNullOrEmpty(second);
			if (firstEmpty)
			{
				if (secondEmpty) return 0;
				return double.MaxValue;
			}
			if (secondEmpty)
			{
				return double.MaxValue;
			}
			var comparer = ignoreCase
				? StringComparer.OrdinalIgnoreCase
				: StringComparer.Ordinal;
			if (comparer.Equals(first, second))
			{
				return 0;
			}
			var firstLength = first.Length;
			var secondLength = second.Length;
			double result;
			if (firstLength > secondLength)
			{
				result = GetDistance(
						ignoreCase ? second.ToLowerInvariant() : second,
						ignoreCase ? first.ToLowerInvariant() : first,
						// swap strings
						secondLength,
						firstLength
				) / (double)secondLength;
			}
			else
			{
				result = GetDistance(
						ignoreCase ? first.ToLowerInvariant() : first,
						ignoreCase ? second.ToLowerInvariant() : second,
						firstLength,
						secondLength
				) / (double)firstLength;
			}
			return result;
		}

		/// <summary>
		/// Calculates the score of a string and compares it to
		/// a string saved by #SetSaved
		/// </summary>
		/// <param name="s">string to compare to saved</param>
		/// <returns>score not less than 0. Lower scores indicate similar
		/// and 0 indicates identical</returns>
		public int GetDistanceFromSaved(string s)
		{
			if (savedLength == 0)
			{
				if (string.IsNullOrEmpty(s)) return 0;
				return s.Length;
			}
			if (string.IsNullOrEmpty(s))
			{
				return savedLength;
			}
			var comparer = ignoreCaseForSaved
				? StringComparer.OrdinalIgnoreCase
				: StringComparer.Ordinal;
			if (comparer.Equals(saved, s))
			{
				return 0;
			}
			var length = s.Length;
			if (savedLength > length)
			{
				return GetDistance(
						ignoreCaseForSaved ? s.ToLowerInvariant() : s,
						// we can just use the saved string, because it is already
						// lowercase.
						saved,
						// swap strings...
						length,
						savedLength
				);
			}
			return GetDistance(
					// we can just use the saved string, because it is already
					// lowercase.
					saved,
					ignoreCaseForSaved ? s.ToLowerInvariant() : s,
					savedLength,
					length
			);
		}

		/// <summary>
		/// Calculates the score of a string and compares it to
		/// a string saved by #SetSaved. The result is relative to the length
		/// of the shorter string, where lower values mean that the two strings are similar.
		/// </summary>
		/// <param name="s">string to compare to saved</param>
		/// <returns>non-negative double that describes the distance of two
		/// strings, double.MaxValue if only one of them is empty</returns>
		public double GetRelativeDistanceFromSaved(string s)
		{
			if (savedLength == 0)
			{
				if (string.IsNullOrEmpty(s)) return 0;
				return double.MaxValue;
			}
			if (string.IsNullOrEmpty(s))
			{
				return double.MaxValue;
			}
			var comparer = ignoreCaseForSaved
				? StringComparer.OrdinalIgnoreCase
				: StringComparer.Ordinal;
			if (comparer.Equals(saved, s))
			{
				return 0;
			}
			var length = s.Length;
			double result;
			if (savedLength > length)
			{
				result = GetDistance(
						ignoreCaseForSaved ? s.ToLowerInvariant() : s,
						// we can just use the saved string, because it is already
						// lowercase.
						saved,
						// swap strings...
						length,
						savedLength
				) / (double)length;
			}
			else
			{
				result = GetDistance(
						// we can just use the saved string, because it is already
						// lowercase.
						saved,
						ignoreCaseForSaved ? s.ToLowerInvariant() : s,
						savedLength,
						length
				) / (double)savedLength;
			}
			return result;
		}
	}
}
