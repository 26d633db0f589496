/*
 * Turns the reflection metadata of one assembly into JSON text describing its exported types,
 * their base types, events, constructors and properties, and the namespaces they use.
 * ExtractAssembly picks an indented or compact formatter and drives a JsonWriter through the
 * sections in a fixed order. It hands every type reference to the InspectorState, which assigns
 * namespace prefixes and collects image properties and template restrictions while the types are
 * written. Because that state fills up during the type pass, the imageProperties array and the
 * namespaces table come after it, so they cover every prefix and property the earlier sections
 * used.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    internal static class AssemblyInspector
    {
        /// <summary>
        /// Builds a fresh InspectorState from the flag and callbacks, so prefixes and counters
        /// start empty for this call.
        /// </summary>
        internal static string ExtractAssembly(Assembly assembly, bool isForms, Func<PropertyInfo, bool> analyzeIfIsImageProperty, Func<Type, PropertyInfo, DataTemplateRestriction> getRestriction, bool compact = false)
        {
            InspectorState state = new InspectorState(isForms, analyzeIfIsImageProperty, getRestriction);
            return ExtractAssembly(assembly, state, compact);
        }

        /// <summary>
        /// A caller that passes its own state keeps its prefixes, image properties and counters
        /// afterwards, for example to call GetFormsVersion once extraction has finished.
        /// </summary>
        internal static string ExtractAssembly(Assembly assembly, InspectorState state, bool compact = false)
        {
            StringBuilder builder = new StringBuilder();
            IOutputFormatter formatter;
            if (!compact)
            {
                formatter = new IndentedOutputFormatter(builder);
            }
            else
            {
                formatter = new CompactOutputFormatter(builder);
            }

            JsonWriter writter = new JsonWriter(formatter);

            writter.StartObject();

            AddAssemblyMetadata(assembly, writter);
            AddTypeInformation(assembly, writter, state);

			// Device styles and the inline-exclusion list are written only when the state was
			// created for the Forms assembly itself.
			if (state.IsFormsAssembly)
			{
	            GenerateDeviceStyles(writter);
                GenerateExcludeFromInliningTypes(writter, state);
			}
            
			// image properties are emitted separately, with the declaring type name and the property name
            if (state.ImageProperties != null)
            {
                // ImageProperties stays null until a first image property is marked, so the whole
                // array is left out when the assembly has none.
                writter.StartArray("imageProperties");
            	
                foreach (PropertyInfo prop in state.ImageProperties)
                {
                    var imagePropertyDeclaringType = prop.DeclaringType;
                    var declaringTypeInfo = imagePropertyDeclaringType.GetTypeInfo();
                    var declaringTypeIsVisualElement = FormsFacts.VisualElementTypeInfo.IsAssignableFrom(imagePropertyDeclaringType.GetTypeInfo());

					writter.StartObject();
                    // GetFullName may still create new prefixes here, which is fine because the
                    // namespaces table is written afterwards.
                    writter.AddValue("type", state.GetFullName(imagePropertyDeclaringType), true);
					writter.AddValue("property", prop.Name, true);
					// This is written unquoted, so the consumer sees a JSON boolean. It is true
					// only for a property named BackgroundImage declared in the Forms core
					// assembly.
					writter.AddValue("isBackground", prop.Name == "BackgroundImage" && declaringTypeInfo.Assembly == FormsFacts.CoreAssembly ? "true" : "false", false);
					writter.AddValue("isVisualElement", declaringTypeIsVisualElement ? "true" : "false", false);
					writter.EndObject();
                }

                writter.EndArray();
            }

            // Maps each prefix used in a full name, such as the "0" in "0:Button", back to its
            // assembly and namespace.
            writter.StartObject("namespaces");

            // publish used Prefixes and namespaces 
            foreach (var prefixDefinition in state.GetPrefixes())
            {
                writter.StartObject(prefixDefinition.Prefix);

                // A null assembly marks a namespace of the inspected assembly itself; other
                // assemblies are named by their full name.
                writter.AddValue("assembly", prefixDefinition.Assembly == assembly ? null : prefixDefinition.AssemblyName, true);
                writter.AddValue("namespace", prefixDefinition.Namespace, true);

                writter.EndObject();    
            }

			writter.EndObject();

            writter.EndObject();

            return builder.ToString();
        }

		/// <summary>
		/// Writes one object per exported type, and the order inside matters. Property objects must
		/// still be open while InspectorState.ProcessProperty writes into them. ProcessType must
		/// run after every declared and inherited property, so it can write and then clear the
		/// restrictions and image flag gathered for this type.
		/// </summary>
		private static void AddTypeInformation(Assembly assembly, JsonWriter builder, InspectorState state)
        {
            builder.StartArray("types");
            foreach (Type type in assembly.ExportedTypes)
            {
                TypeInfo typeInfo = type.GetTypeInfo();

                builder.StartObject();
                AddBasicTypeAttributes(type, builder, state);

                // BASE TYPE
                if (typeInfo.BaseType != null)
                {
                    builder.StartObject("baseType");
                    AddBasicTypeAttributes(typeInfo.BaseType, builder, state);
                    builder.EndObject();
                }
                else
                {
                    // Types without a base, such as interfaces and System.Object, get an explicit
                    // null rather than a missing key.
                    builder.AddValue("baseType", null, false);
                }

				builder.AddBoolValue("isInterface", typeInfo.IsInterface);

                // EVENTS
                builder.StartArray("events");
                foreach (EventInfo eventInfo in typeInfo.DeclaredEvents)
                {
                    if (eventInfo.DeclaringType == type)
                    {
                        builder.AddValue(eventInfo.Name);	
                    }
                }
                builder.EndArray();

                // The ctors array appears only if some public constructor takes parameters; once
                // it does, every public constructor is listed as an array of its parameter types.
                // Example: public constructors () and (int) give [[], [int]], while a type with
                // only () gets no ctors key.
                var ctors = typeInfo.DeclaredConstructors.Where(c => c.IsPublic);
                if (ctors.Any(c => c.GetParameters().Length != 0))
                {
                    // CONSTRUCTORS
                    builder.StartArray("ctors");

                    foreach (ConstructorInfo ctor in ctors)
                    {
                        builder.StartArray();
                        foreach(ParameterInfo paramInfo in ctor.GetParameters())
                        {
                            builder.StartObject();
                            builder.AddValue("fullName", state.GetFullName(paramInfo.ParameterType), true);
                            AddBasicTypeAttributes(paramInfo.ParameterType, builder, state);
                            builder.EndObject();
                        }
                        builder.EndArray();
                    }

                    builder.EndArray();
                }

                // CONTENT PROPERTY
                var contentPropertyAtt = typeInfo.GetCustomAttribute<ContentPropertyAttribute>();
                // A missing attribute is written as an unquoted JSON null.
                builder.AddValue("contentProperty", contentPropertyAtt != null ? contentPropertyAtt.Name : null, true);

                // PROPERTIES
                builder.StartObject("props");
                // DeclaredProperties covers only properties declared on this type; inherited ones
                // are handled below and never get an entry in props.
                foreach (PropertyInfo prop in typeInfo.DeclaredProperties)
                {
                    builder.StartObject(prop.Name);
                    builder.StartObject("type");
                    AddBasicTypeAttributes(prop.PropertyType, builder, state);
                    builder.EndObject();

                    // ProcessProperty can add isImageProperty to the still-open property object
                    // and record a template restriction for the current type.
                    state.ProcessProperty(prop, builder);

                    builder.EndObject();
                }

                builder.EndObject();

                // INHERITED PROPERTIES
                foreach (PropertyInfo prop in type.GetRuntimeProperties())
                {
                    if (prop.DeclaringType != type)
                    {
                        state.ProcessInheritedProperty(type, prop, builder);
                    }
                }

                state.ProcessType(type, builder);

                builder.EndObject();
            }

            builder.EndArray();
        }


        /// <summary>
        /// Recurses through generic arguments and parameters, so Dictionary&lt;string,
        /// List&lt;int&gt;&gt; yields nested genericArgs down to int. Every name goes through the
        /// state, which registers its namespace prefix as a side effect.
        /// </summary>
        public static void AddBasicTypeAttributes(Type aType, JsonWriter builder, InspectorState state)
        {
            builder.AddValue("fullName", state.GetFullName(aType), true);

            builder.AddBoolValue("isGenericInstance", aType.IsConstructedGenericType);
            builder.AddBoolValue("isGenericParameter", aType.IsGenericParameter);

            if (aType.IsConstructedGenericType)
            {
                builder.StartArray("genericArgs");
                foreach (Type genericArg in aType.GenericTypeArguments)
                {
                    builder.StartObject();
                    builder.AddValue("fullName", state.GetFullName(genericArg), true);
                    AddBasicTypeAttributes(genericArg, builder, state);
                    builder.EndObject();
                }
                builder.EndArray();
            }

            TypeInfo typeInfo = aType.GetTypeInfo();

            builder.AddBoolValue("isGenericDefinition", typeInfo.IsGenericTypeDefinition);
            if (typeInfo.IsGenericTypeDefinition)
            {
                builder.StartArray("genericParams");
                foreach (Type genericParam in typeInfo.GenericTypeParameters)
                {
                    builder.StartObject();
                    builder.AddValue("fullName", state.GetFullName(genericParam), true);
                    AddBasicTypeAttributes(genericParam, builder, state);
                    builder.EndObject();
                }
                builder.EndArray();
            }
        }

        /// <summary>
        /// Reads the version attributes through CustomAttributeData, taking the single constructor
        /// argument as text without creating attribute instances. Either key is left out when its
        /// attribute is absent.
        /// </summary>
        private static void AddAssemblyMetadata(Assembly assembly, JsonWriter builder)
        {
            builder.AddValue("fullName", assembly.FullName, true);

            // name, fileVersionAttribute, versionAttribute
            foreach (CustomAttributeData attrib in assembly.CustomAttributes)
            {
                if (attrib.AttributeType == typeof(AssemblyFileVersionAttribute) && attrib.ConstructorArguments.Count == 1)
                {
                    builder.AddValue("fileVersionAttribute", attrib.ConstructorArguments[0].Value.ToString(), true);
                }
                if (attrib.AttributeType == typeof(AssemblyVersionAttribute) && attrib.ConstructorArguments.Count == 1)
                {
                    builder.AddValue("versionAttribute", attrib.ConstructorArguments[0].Value.ToString(), true);
                }
            }
        }

        /// <summary>
        /// Lists the field names of Device.Styles, dropping any name ending in "Key", so a field
        /// XKey is skipped while X is listed.
        /// </summary>
        private static void GenerateDeviceStyles(JsonWriter builder)
        {
            builder.StartArray("deviceStyles");

            foreach (var field in typeof(Device.Styles).GetTypeInfo().DeclaredFields)
            {
                if (!field.Name.EndsWith("Key"))
                {
                    builder.AddValue(field.Name);
                }
            }
            builder.EndArray();
        }

		/// <summary>
		/// Each entry is a bare type descriptor from AddBasicTypeAttributes, written in the order
		/// of the array below.
		/// </summary>
		public static void GenerateExcludeFromInliningTypes(JsonWriter builder, InspectorState state)
		{ 
			// create a array of types which are forbidden to be inlined - style, resourceDictioanry, DataTemplate

            Type[] inlineForbidenTypes = {
                    typeof(ResourceDictionary),
                    typeof(Style),
                    typeof(DataTemplate)
            };

			builder.StartArray("excludeInline");
			foreach (var type in inlineForbidenTypes)
			{
                builder.StartObject();
                AddBasicTypeAttributes(type, builder, state);
                builder.EndObject();
			}
			builder.EndArray();
		}
    }
}
