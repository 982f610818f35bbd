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

		public override bool Equals(object aOther)
		{
			var lOther = aOther as LicenseCacheKeyPair<T1, T2>;
			return (lOther != null) && EqualityComparer<T1>.Default.Equals(First, lOther.First) && EqualityComparer<T2>.Default.Equals(Second, lOther.Second);
		}

		public override int GetHashCode()
		{
			return (EqualityComparer<T1>.Default.GetHashCode(First) * 397) ^ EqualityComparer<T2>.Default.GetHashCode(Second);
		}
	}
}
