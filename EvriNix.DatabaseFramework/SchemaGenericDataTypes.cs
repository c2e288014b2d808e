/*
 * Names generic schema data type categories as uint values, with None as zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace EvriNix.DatabaseFramework
{
	public enum SchemaGenericDataTypes : uint
	{
		None		= 0
		, String	= 0xFFFFFF01
		, Numeric	= 0xFFFFFF02
		, DateTime	= 0xFFFFFF04
		, Binary	= 0xFFFFFF08
		, Real		= 0xFFFFFF12
	}
}
