// Stand-in for BLToolkit (not served by any registry): marks the classes TypeFactory builds (callers tell them from
// the original types by it).
using System;

namespace BLToolkit.TypeBuilder
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class BLToolkitGeneratedAttribute : Attribute
	{
	}
}
