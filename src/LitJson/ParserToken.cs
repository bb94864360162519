/*
 * Internal parser symbols; None is Char.MaxValue + 1, so every value lies above any char code.
 */
using System;

namespace LitJson
{
	internal enum ParserToken
	{
		None = System.Char.MaxValue + 1,
		Number,
		True,
		False,
		Null,
		CharSeq,
		Char,
		Text,
		Object,

		ObjectPrime,
		Pair,
		PairRest,
		Array,
		ArrayPrime,
		Value,
		ValueRest,
		String,

		End,
		Epsilon
	}
}
