/*
 * Bit flags that can be combined, e.g. Recursive | CaseSensitive is 1 | 2 = 3.
 */
using System;
namespace EvriNix.DatabaseFramework
{
	[Flags]
	public enum RelationshipInferenceRule : uint
	{
		None = 0,
		Recursive = 1 << 0,
		CaseSensitive = 1 << 1,
		ParentTableNameBeginsChildColumnName = 1 << 2,
		ParentColumnNameEndsChildColumnName = 1 << 3
	}
}
