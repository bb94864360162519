/*
 * Kinds of JSON value, with None as the zero value.
 */
using System;

namespace LitJson
{
	public enum JsonType
	{
		None,

		Object,
		Array,
		String,
		Int,
		Long,
		Double,
		Boolean
	}
}
