/*
 * Holds the state shared across one assembly extraction. It assigns short numeric prefixes to each
 * assembly and namespace pair met while writing full names, and collects image properties for the
 * whole assembly. It also keeps per-type template restrictions and an image flag, which
 * ProcessType writes into the current type object and then clears. It counts types, properties and
 * methods so GetFormsVersion can work from the totals. For each type, callers must run
 * ProcessProperty and ProcessInheritedProperty before ProcessType, or the restrictions would land
 * on the next type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UXDivers.Gorilla
{

    internal class InspectorState
    {
		private readonly Func<System.Reflection.PropertyInfo, bool> _analyzeIfIsImageProperty;
		private readonly Func<Type, PropertyInfo, DataTemplateRestriction> _getRestriction;
        private readonly Dictionary<Assembly, Dictionary<string, string>> _prefixesByAssembly;

		/// <summary>
		/// Keyed by PropertyInfo for the type being written; it is created on the first restriction
		/// and cleared, not dropped, after each type.
		/// </summary>
		private Dictionary<PropertyInfo, DataTemplateRestriction> _propertyRestrictions;

        private bool _typeIncludeImageProperties;

        /// <summary>
        /// One counter shared across all assemblies, so prefixes are unique in the whole output:
        /// "0", "1", "2" in order of first use.
        /// </summary>
        private uint _nextName;


        private int _typeCount;
        private int _propertyCount;
        private int _inheritedPropertyCount;
        private int _methodCount;
        private int _inheritedMethodCount;

		internal InspectorState(bool isFormsAssembly, Func<PropertyInfo, bool> analyzeIfIsImageProperty, Func<Type, PropertyInfo, DataTemplateRestriction> getRestriction)
		{
            IsFormsAssembly = isFormsAssembly;
			_analyzeIfIsImageProperty = analyzeIfIsImageProperty;
			_getRestriction = getRestriction;
            _prefixesByAssembly = new Dictionary<Assembly, Dictionary<string, string>>();
		}

        internal bool IsFormsAssembly { get; }

        internal List<PropertyInfo> ImageProperties { get; private set; }

        internal string GetNamespacePrefix(Type type)
        {
            var typeInfo = type.GetTypeInfo();
            return GetNamespacePrefix(typeInfo.Assembly, type.Namespace);
        }

        /// <summary>
        /// Example: if System is the first namespace met overall and gets prefix "0",
        /// typeof(string) becomes "0:String". Only Type.Name is used, so a generic definition keeps
        /// its arity suffix, as in "List`1".
        /// </summary>
        internal string GetFullName(Type type)
        {
            return GetNamespacePrefix(type) + ":" + type.Name;
        }

        /// <summary>
        /// A null namespace is stored as the empty string, so global types share one prefix per
        /// assembly. Repeat calls for the same pair return the stored prefix; a new pair takes the
        /// next counter value.
        /// </summary>
        internal string GetNamespacePrefix(Assembly assembly, string @namespace)
        {
            string prefix = null;

            if (@namespace == null)
            {
                @namespace = string.Empty;
            }

            Dictionary<string, string> assemblyDictionary;

            // A freshly added dictionary is empty, so the lookup is only needed for an assembly
            // already seen.
            if (!_prefixesByAssembly.TryGetValue(assembly, out assemblyDictionary))
            {
                assemblyDictionary = new Dictionary<string, string>();
                _prefixesByAssembly.Add(assembly, assemblyDictionary);
            }
            else
            {
                assemblyDictionary.TryGetValue(@namespace, out prefix);
            }

            if (prefix == null)
            {
                prefix = _nextName.ToString();
                _nextName++;

                assemblyDictionary.Add(@namespace, prefix);
            }

            return prefix;
        }

        internal struct NamespaceDefinition
        {
            public NamespaceDefinition(string prefix, Assembly assembly, string @namespace)
            {
                Prefix = prefix;
                Assembly = assembly;
                Namespace = @namespace;
            }

            public string Prefix { get; }

            public string AssemblyName => Assembly.FullName;

            public Assembly Assembly { get; }

            public string Namespace { get; }
        }

        /// <summary>
        /// Enumerates lazily over the live dictionaries, so no new prefix may be requested while
        /// the result is being walked.
        /// </summary>
        internal IEnumerable<NamespaceDefinition> GetPrefixes()
        {
            foreach (var assemblyPair in _prefixesByAssembly)
            {
                foreach (var namespacePair in assemblyPair.Value)
                {
                    yield return new NamespaceDefinition(namespacePair.Value, assemblyPair.Key, namespacePair.Key);
                }
            }
        }


        /// <summary>
        /// Method counts are gathered only for the Forms assembly. Each restriction becomes an
        /// object keyed by property name. A specific-type restriction writes its expected content
        /// type and a generic one the index of its generic parameter, and both may add subtypes;
        /// any other restriction type raises GorillaCriticalException.
        /// </summary>
        internal void ProcessType(Type type, JsonWriter builder)
        {
            _typeCount++;

			if (IsFormsAssembly)
			{
				CalculateMethodMetrics(type);
			}

			if (_typeIncludeImageProperties)
			{
				builder.AddBoolValue("hasImageProperties", true);
			}

			if (_propertyRestrictions != null && _propertyRestrictions.Count > 0)
			{
				builder.StartObject("dataTemplatePropRestrictions");

				foreach (var kvp in _propertyRestrictions)
				{
					builder.StartObject(kvp.Key.Name);
					var typeRestriction = kvp.Value as DataTemplateSpecificTypeRestriction;

					if (typeRestriction != null)
					{
						builder.StartObject("type");
						AssemblyInspector.AddBasicTypeAttributes(typeRestriction.ContentExpectedType, builder, this);
						builder.EndObject();

						ProcessSubtypeRestrictions(typeRestriction.ContentRestrictions, builder);
					}
					else
					{
						var genericRestriction = kvp.Value as DataTemplateGenericTypeRestriction;

						if (genericRestriction != null)
						{
							builder.AddIntValue("genericParameterIndex", genericRestriction.GenericParameterIndex);

							ProcessSubtypeRestrictions(genericRestriction.ContentRestrictions, builder);
						}
						else
						{
							throw new GorillaCriticalException($"Unknown restriction type '{kvp.Value.GetType().FullName}'.");
						}
					}

					builder.EndObject();
				}

				builder.EndObject();
			}

            // Clearing here keeps one type's flag and restrictions from leaking into the next
            // type.
            ResetCurrentTypeTrackData();
        }

        private void ResetCurrentTypeTrackData()
        {
            if (_propertyRestrictions != null) _propertyRestrictions.Clear();
			_typeIncludeImageProperties = false;
        }

        /// <summary>
        /// A null array writes nothing at all, not an empty subtypes array. Only non-empty-property
        /// checks are handled; any other entry throws GorillaCriticalException.
        /// </summary>
        internal void ProcessSubtypeRestrictions(SubtypeRestriction[] restrictions, JsonWriter builder)
		{
			if (restrictions == null) return;

			builder.StartArray("subtypes");

			for (int i = 0; i < restrictions.Length; i++)
			{
				var checkNotEmpty = restrictions[i] as SubtypeCheckNonEmptyPropertyRestriction;

				if (checkNotEmpty != null)
				{
					builder.StartObject();

					builder.StartObject("whenType");
					AssemblyInspector.AddBasicTypeAttributes(checkNotEmpty.WhenIsOfType, builder, this);
					builder.EndObject();

					builder.AddValue("notEmptyPropertyCheck", checkNotEmpty.PropertyName);

					builder.EndObject();
				}
				else
				{
					throw new GorillaCriticalException($"Unknown subtype restriction type '{restrictions[i].GetType().FullName}'.");
				}
			}

			builder.EndArray();
		}

        /// <summary>
        /// Image detection asks the callback first. For non-Forms assemblies it then falls back to
        /// any attribute whose type name starts with GorillaImageProperty, matched by name so the
        /// attribute may come from any assembly. Restrictions are requested with the property's
        /// declaring type.
        /// </summary>
        internal void ProcessProperty(PropertyInfo property, JsonWriter builder)
        {
            _propertyCount++;

            bool isImageProperty = _analyzeIfIsImageProperty != null && _analyzeIfIsImageProperty.Invoke(property);

            if (!isImageProperty & !IsFormsAssembly)
            {
                foreach (CustomAttributeData attrib in property.CustomAttributes)
                {
                    if (attrib.AttributeType.Name.StartsWith("GorillaImageProperty", StringComparison.Ordinal))
                    {
                        isImageProperty = true;
                        break;
                    }
                }
            }

            if (isImageProperty)
            {
                MarkImageProperty(property, builder);
            }

            if (_getRestriction != null)
            {
                var restriction = _getRestriction.Invoke(property.DeclaringType, property);
                if (restriction != null)
                {
                    if (_propertyRestrictions == null)
                    {
                        _propertyRestrictions = new Dictionary<PropertyInfo, DataTemplateRestriction>();
                    }

                    _propertyRestrictions.Add(property, restriction);
                }
            }
        }

        /// <summary>
        /// Unlike ProcessProperty, the restriction is requested with the derived type, so the
        /// callback can answer differently for a property inherited by a given subclass.
        /// </summary>
        internal void ProcessInheritedProperty(Type type, PropertyInfo property, JsonWriter builder)
        {
            _inheritedPropertyCount++;

            if (_getRestriction != null)
            {
                var restriction = _getRestriction.Invoke(type, property);
                if (restriction != null)
                {
                    if (_propertyRestrictions == null)
                    {
                        _propertyRestrictions = new Dictionary<PropertyInfo, DataTemplateRestriction>();
                    }

                    _propertyRestrictions.Add(property, restriction);
                }
            }
        }

		// to keep things simple we store the properties to a separate array
        private void MarkImageProperty(PropertyInfo property, JsonWriter builder)
        {
			// Writes the flag into the property object still open in the writer, so this must run
			// between that object's StartObject and EndObject.
			builder.AddBoolValue("isImageProperty", true);
            
            if (ImageProperties == null)
            {
                ImageProperties = new List<PropertyInfo>();
            }

            ImageProperties.Add(property); 
            _typeIncludeImageProperties = true;
        }

        /// <summary>
        /// GetRuntimeMethods also returns inherited methods; those declared by the type itself
        /// count as its own methods and the rest as inherited.
        /// </summary>
        private void CalculateMethodMetrics(Type type)
        {
            foreach (var method in type.GetRuntimeMethods())
            {
                if (method.DeclaringType == type)
                {
                    _methodCount++;
                }
                else
                {
                    _inheritedMethodCount++;
                }
            }
        }

        /// <summary>
        /// Passes the running totals, so the result is only meaningful after all types are
        /// processed. Method totals stay zero unless the state was created for the Forms assembly.
        /// </summary>
        internal string[] GetFormsVersion(out bool exactMatch)
        {
            return FormsVersionDetector.GetFormsVersion(_typeCount, _propertyCount, _inheritedPropertyCount, _methodCount, _inheritedMethodCount, out exactMatch);
        }
    }
}
