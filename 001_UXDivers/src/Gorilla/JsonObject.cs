/*
 * A JSON object whose members read as properties: Forms bindings ("{Binding Name}") and
 * LocalizeExtension look members up through the type an IReflectableType reflects, so sample data
 * and localized resources loaded from JSON bind by member name. Nested objects are JsonObjects,
 * arrays are lists, other values their plain CLR values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UXDivers.Gorilla
{
    /// <summary>
    /// Implements IReflectableType so that reflection-based lookups going through GetTypeInfo see
    /// each JSON member as a read-only property of type object. The values are converted once, in
    /// the constructor, and this class never changes them afterwards.
    /// </summary>
    class JsonObject : IReflectableType
    {
        readonly Dictionary<string, object> _values;

        JsonObject(JObject json)
        {
            // Keys are the JSON property names, compared case-sensitively by the default comparer,
            // so a binding path must match the JSON casing exactly. Each value goes through From,
            // so the whole tree is converted eagerly and every nested object becomes its own
            // JsonObject.
            _values = json.Properties().ToDictionary(p => p.Name, p => From(p.Value));
        }

        public static object From(JToken json)
        {
            // Example: [1, {"a": "x"}] becomes a List<object> holding the number 1 and a
            // JsonObject whose "a" is "x". A JSON null gives a JValue whose Value is null. Any
            // token that is not a JValue, object or array also yields null, through the "as" cast.
            switch (json.Type)
            {
                case JTokenType.Object:
                    return new JsonObject((JObject)json);
                case JTokenType.Array:
                    return json.Select(From).ToList();
                default:
                    return (json as JValue)?.Value;
            }
        }

        /// <summary>
        /// Returns null both for a missing name and for a member whose JSON value is null, so
        /// callers cannot tell these two cases apart.
        /// </summary>
        public object this[string name]
        {
            get { return _values.TryGetValue(name, out var value) ? value : null; }
        }

        public IEnumerable<string> Names
        {
            get { return _values.Keys; }
        }

        /// <summary>
        /// Each call makes a new JsonType bound to this instance, so the reflected properties are
        /// this object's keys, not ones shared by every JsonObject.
        /// </summary>
        public TypeInfo GetTypeInfo()
        {
            return new JsonType(this);
        }

        /// <summary>
        /// Everything except property lookup is forwarded to typeof(JsonObject) by TypeDelegator.
        /// </summary>
        class JsonType : TypeDelegator
        {
            readonly JsonObject _json;

            public JsonType(JsonObject json) : base(typeof(JsonObject))
            {
                _json = json;
            }

            protected override PropertyInfo GetPropertyImpl(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
            {
                // Binding flags, return type and parameter types are all ignored. A name that is
                // not a key yields null, just as for an undeclared property.
                return _json._values.ContainsKey(name) ? new JsonProperty(this, name) : null;
            }

            public override PropertyInfo[] GetProperties(BindingFlags bindingAttr)
            {
                // One property for each key, in the order the dictionary enumerates them.
                return _json.Names.Select(n => (PropertyInfo)new JsonProperty(this, n)).ToArray();
            }
        }

        class JsonProperty : PropertyInfo
        {
            readonly Type _type;
            readonly string _name;

            public JsonProperty(Type type, string name)
            {
                _type = type;
                _name = name;
            }

            public override string Name => _name;
            /// <summary>
            /// Always object, because a member may hold a string, a number, a list, a nested
            /// JsonObject or null.
            /// </summary>
            public override Type PropertyType => typeof(object);
            public override Type DeclaringType => _type;
            public override Type ReflectedType => _type;
            public override PropertyAttributes Attributes => PropertyAttributes.None;
            public override bool CanRead => true;
            public override bool CanWrite => false;
            public override MethodInfo[] GetAccessors(bool nonPublic) => new MethodInfo[] { GetGetMethod(nonPublic) };
            public override MethodInfo GetGetMethod(bool nonPublic) => new JsonGetter(this);
            public override MethodInfo GetSetMethod(bool nonPublic) => null;
            public override ParameterInfo[] GetIndexParameters() => new ParameterInfo[0];
            public override object[] GetCustomAttributes(bool inherit) => new object[0];
            public override object[] GetCustomAttributes(Type attributeType, bool inherit) => new object[0];
            public override bool IsDefined(Type attributeType, bool inherit) => false;

            public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
            {
                // Reads the named key from whatever object is passed, which must be a JsonObject
                // (otherwise the cast throws). The value is read at call time, not from the
                // instance that produced this property.
                return ((JsonObject)obj)[_name];
            }

            public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A synthetic getter for callers that invoke the accessor method instead of calling
        /// GetValue.
        /// </summary>
        class JsonGetter : MethodInfo
        {
            readonly JsonProperty _property;

            public JsonGetter(JsonProperty property)
            {
                _property = property;
            }

            public override string Name => "get_" + _property.Name;
            public override Type ReturnType => typeof(object);
            public override Type DeclaringType => _property.DeclaringType;
            public override Type ReflectedType => _property.ReflectedType;
            public override MethodAttributes Attributes => MethodAttributes.Public;
            /// <summary>
            /// No runtime method stands behind this getter, so there is no handle to return.
            /// </summary>
            public override RuntimeMethodHandle MethodHandle => throw new NotSupportedException();
            public override ICustomAttributeProvider ReturnTypeCustomAttributes => null;
            public override MethodInfo GetBaseDefinition() => this;
            public override MethodImplAttributes GetMethodImplementationFlags() => MethodImplAttributes.Managed;
            public override ParameterInfo[] GetParameters() => new ParameterInfo[0];
            public override object[] GetCustomAttributes(bool inherit) => new object[0];
            public override object[] GetCustomAttributes(Type attributeType, bool inherit) => new object[0];
            public override bool IsDefined(Type attributeType, bool inherit) => false;

            public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture)
            {
                // The invocation parameters travel as GetValue's index argument, which GetValue
                // ignores.
                return _property.GetValue(obj, invokeAttr, binder, parameters, culture);
            }
        }
    }
}
