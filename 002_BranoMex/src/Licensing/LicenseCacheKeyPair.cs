using System;
using System.Collections.Generic;

namespace Licensing {
	/// <summary>
	/// A pair of values used as a dictionary key (product name and platform) or cached value.
	/// </summary>
	public class LicenseCacheKeyPair<T1, T2>
	{
		public LicenseCacheKeyPair(T1 aFirst, T2 aSecond)
		{
			First = aFirst;
			Second = aSecond;
		}

		public T1 First { get; private set; }
		public T2 Second { get; private set; }

		// Names and platforms are registry key names, which don't differ by case (Mono's registry
		// gives them in lower case).
		private static bool Same<T>(T aOne, T aOther)
		{
			return (aOne is string) && (aOther is string) ? String.Equals(aOne as string, aOther as string, StringComparison.OrdinalIgnoreCase) : EqualityComparer<T>.Default.Equals(aOne, aOther);
		}

		private static int Hash<T>(T aValue)
		{
			return aValue is string ? StringComparer.OrdinalIgnoreCase.GetHashCode(aValue as string) : EqualityComparer<T>.Default.GetHashCode(aValue);
		}

		public override bool Equals(object aOther)
		{
			var lOther = aOther as LicenseCacheKeyPair<T1, T2>;
			return (lOther != null) && Same(First, lOther.First) && Same(Second, lOther.Second);
		}

		public override int GetHashCode()
		{
			return (Hash(First) * 397) ^ Hash(Second);
		}
	}
}
