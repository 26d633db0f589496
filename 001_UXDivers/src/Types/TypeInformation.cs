namespace UXDivers.Types
{
	/// <summary>
	/// A type named by its name, its CLR namespace and, when given, its assembly.
	/// </summary>
	class TypeInformation
	{
		public TypeInformation (string name, string @namespace, string assemblyName)
		{
			Name = name;
			Namespace = @namespace;
			AssemblyName = assemblyName;
		}

		public string Name { get; }

		public string Namespace { get; }

		public string AssemblyName { get; }
	}
}
