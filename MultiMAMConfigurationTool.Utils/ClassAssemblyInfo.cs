using System;

namespace MultiMAMConfigurationTool.Utils
{
    public class ClassAssemblyInfo
	{
		public ClassAssemblyInfo( string className, string assemblyName )
		{
			if ( className == null )
			{
				throw new ArgumentNullException( "className" );
			}
			if ( assemblyName == null )
			{
				throw new ArgumentNullException( "assemblyName" );
			}
			ClassName    = className;
			AssemblyName = assemblyName;
		}

		public string AssemblyName { get; set; }

		public string ClassName { get; set; }

		public override string ToString()
		{
			return ClassName;
		}
	}
}
