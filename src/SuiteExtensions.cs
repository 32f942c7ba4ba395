/*
 * Extension helpers that flip a suit between solid and striped, format a string with arguments,
 * and parse an enum value from its name.
 */
using System;

#region Suites

public static class SuiteExtensions
{

	#region Suite
		public static BilliardGameState.Suit Invert(this BilliardGameState.Suit suit)
		{
				return suit == BilliardGameState.Suit.solid ? BilliardGameState.Suit.striped : BilliardGameState.Suit.solid;
		}	

		/// <summary>
		/// A null suit stays null.
		/// </summary>
		public static BilliardGameState.Suit? Invert(this BilliardGameState.Suit? suit)
		{
				return suit == null ? (BilliardGameState.Suit?)null : suit.Value.Invert();
		}
	#endregion

	// Convenience method for stringify with object array. 
	public static string F(this string s, params object[] args) 
	{
			return string.Format(L.DecodeAt(s), args);
	}

	public static T ToEnum<T>(this string value)
	{
			// Enum.Parse is case-sensitive here and throws on an unknown name.
			return (T) Enum.Parse(typeof (T), value);
	}
}

#endregion
