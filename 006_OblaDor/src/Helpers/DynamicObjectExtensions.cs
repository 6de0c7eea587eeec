/*
 * Reads a member of a DynamicObject by name at run time, the way the C# compiler handles a dynamic
 * member access, by building a runtime binder and a call site on each call.
 */
using System.Dynamic;
using Microsoft.CSharp.RuntimeBinder;

namespace OblaDor.Helpers
{
	public static class DynamicObjectExtensions
	{
		public static object GetDynamicMember ( this DynamicObject obj, string memberName )
		{
			// The binder resolves memberName against the object's runtime type, so an unknown name
			// fails only when the call site is invoked, with a RuntimeBinderException, not at
			// compile time.
			var binder = Binder.GetMember ( CSharpBinderFlags.None, memberName, obj.GetType ( ), new[] { CSharpArgumentInfo.Create ( CSharpArgumentInfoFlags.None, null ) } );
//			ReSharper disable once PossibleNullReferenceException
			var callsite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create ( binder );

			return callsite.Target ( callsite, obj );
		}

		public static T GetDynamicMember<T> ( this DynamicObject obj, string memberName )
		{
			var binder = Binder.GetMember ( CSharpBinderFlags.None, memberName, obj.GetType ( ), new[] { CSharpArgumentInfo.Create ( CSharpArgumentInfoFlags.None, null ) } );
//			ReSharper disable once PossibleNullReferenceException
			var callsite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create ( binder );

			// Unlike the other overload, the result is cast to T, so a mismatched type throws
			// InvalidCastException; even a boxed int read as long fails.
			return ( T )callsite.Target ( callsite, obj );
		}
	}
}
