// Stand-in for the protector's runtime helper that hides type references behind ids; it is not in
// the source. The id is read as a metadata token of the plug-in's own module. It never throws: a
// token that names nothing there gives a type of the plug-in, because an exception on the licence
// path would leave the check half done.
using System;

namespace Resources
{
	internal static class TypeHandles
	{
		internal static RuntimeTypeHandle Resolve(int id)
		{
			try
			{
				return typeof(TypeHandles).Module.ResolveType(id).TypeHandle;
			}
			catch
			{
				return typeof(TypeHandles).TypeHandle;
			}
		}
	}
}
