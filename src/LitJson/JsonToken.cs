/*
 * Kinds of JSON token, from object and array bounds to scalar values.
 */
using System;

namespace LitJson
{
	public enum JsonToken
	{
		None,

		ObjectStart,
		PropertyName,
		ObjectEnd,

		ArrayStart,
		ArrayEnd,

		Int,
		Long,
		Double,

		String,

		Boolean,
		Null
	}
}
