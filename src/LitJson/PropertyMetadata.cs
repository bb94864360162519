/*
 * Reflected member info, with its type and a flag for whether it is a field.
 */
using System;
using System.Reflection;

namespace LitJson {

	internal struct PropertyMetadata {

		public MemberInfo Info;
		public bool       IsField;
		public Type       Type;
	}
}
