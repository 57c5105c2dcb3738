using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Xml.XPath;
using DotNetLibraries.Logging;
using Elviria.MT4Net;
using MAMInfoHash;
using Path = System.IO.Path;

namespace MultiMAMConfigurationTool.Utils
{
	/// <summary>
	/// Creates types from their names by reflection so handler modules can be loaded without
	/// compile-time references.
	/// </summary>
	public static class ObjectFactory
	{
		public static object CreateInstance( string fullName )
		{
			if ( string.IsNullOrEmpty( fullName ) )
			{
				return null;
			}
			// Splits at the last dot, for example "A.B.C" gives assembly "A.B" and class "C". A
			// name with no dot makes num -1, and Substring then throws.
			int    num    = fullName.LastIndexOf( ".", StringComparison.OrdinalIgnoreCase );
			string text   = fullName.Substring( 0,       num );
			string text2  = fullName.Substring( num + 1 );
			// When the tail already begins with the prefix, the tail is taken as the full class
			// name; otherwise it is qualified with the prefix.
			bool   result = text2.StartsWith( text, StringComparison.OrdinalIgnoreCase );
			object result2;
			if ( result )
			{
				result2 = CreateInstance( text, text2 );
			}
			else
			{
				result2 = CreateInstance( text, string.Format( CultureInfo.InvariantCulture, "{0}.{1}", new object[] { text, text2 } ) );
			}
			return result2;
		}

		public static object CreateInstance( string assemblyName, string className )
		{
			// Builds "ClassName, AssemblyName". Type.GetType returns null if it cannot resolve the
			// type, and then null is returned instead of throwing.
			string assemblyQualifiedName = string.Format( CultureInfo.InvariantCulture, "{1}, {0}", new object[] { assemblyName, className } );
			Type   type                  = Type.GetType( assemblyQualifiedName );
			if ( ( type == null ) )
			{
				return null;
			}
			var obj = Activator.CreateInstance( type );
			return obj;
		}

		public static IList<ClassAssemblyInfo> GetInheritedImplementationsAndAssemblies( Type baseType )
		{
			if ( baseType == null )
			{
				throw new ArgumentNullException( "baseType" );
			}
			List<ClassAssemblyInfo> list      = new List<ClassAssemblyInfo>();
			AppDomain               domain    = AppDomain.CurrentDomain;

			Assembly[] assemblies = domain.GetAssemblies();
			foreach ( Assembly assembly in assemblies )
			{
				// GetTypes throws ReflectionTypeLoadException for an assembly that has types which
				// cannot be loaded; the types that did load are still scanned.
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch ( ReflectionTypeLoadException e )
				{
					types = e.Types;
				}
				list.AddRange( from t in types
					where t != null && t.IsSubclassOf( baseType ) && !t.IsAbstract
					select new ClassAssemblyInfo( t.FullName, assembly.GetName().Name ) );
			}
			return list;
		}
	}
}
