using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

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
			// name with no dot makes lastDot -1, and Substring then throws.
			int    lastDot      = fullName.LastIndexOf( ".", StringComparison.OrdinalIgnoreCase );
			string assemblyName = fullName.Substring( 0, lastDot );
			string className    = fullName.Substring( lastDot + 1 );
			// When the tail already begins with the prefix, the tail is taken as the full class
			// name; otherwise it is qualified with the prefix.
			if ( className.StartsWith( assemblyName, StringComparison.OrdinalIgnoreCase ) )
			{
				return CreateInstance( assemblyName, className );
			}
			return CreateInstance( assemblyName, string.Format( CultureInfo.InvariantCulture, "{0}.{1}", assemblyName, className ) );
		}

		public static object CreateInstance( string assemblyName, string className )
		{
			// Builds "ClassName, AssemblyName". Type.GetType returns null if it cannot resolve the
			// type, and then null is returned instead of throwing.
			string assemblyQualifiedName = string.Format( CultureInfo.InvariantCulture, "{1}, {0}", assemblyName, className );
			Type   type                  = Type.GetType( assemblyQualifiedName );
			if ( type == null )
			{
				return null;
			}
			return Activator.CreateInstance( type );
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
