/*
 * A JSON object (sample data, resx values) whose keys bind as properties. Xamarin.Forms bindings
 * reflect on the TypeInfo that an IReflectableType gives; here that type has one read-only
 * property per key, typed object. Nested objects come back wrapped the same way, arrays as lists
 * and plain values as their CLR values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UXDivers.Gorilla
{
    internal class JsonBindable : IReflectableType
    {
        public JsonBindable(JObject json)
        {
            Json = json;
        }

        public JObject Json { get; private set; }

        public TypeInfo GetTypeInfo()
        {
            return new JsonType(this);
        }

        public override string ToString()
        {
            return Json.ToString();
        }

        internal static object Wrap(JToken token)
        {
            if (token is JObject)
                return new JsonBindable((JObject)token);
            if (token is JArray)
                return token.Select(Wrap).ToList();
            return (token as JValue)?.Value;
        }

        class JsonType : TypeDelegator
        {
            readonly JsonBindable _instance;

            public JsonType(JsonBindable instance) : base(typeof(JsonBindable))
            {
                _instance = instance;
            }

            protected override PropertyInfo GetPropertyImpl(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
            {
                return _instance.Json.Property(name) == null ? null : new JsonProperty(name, this);
            }

            public override PropertyInfo[] GetProperties(BindingFlags bindingAttr)
            {
                return _instance.Json.Properties().Select(p => (PropertyInfo)new JsonProperty(p.Name, this)).ToArray();
            }
        }

        class JsonProperty : PropertyInfo
        {
            readonly string _name;
            readonly Type _declaringType;
            readonly JsonGetter _getter;

            public JsonProperty(string name, Type declaringType)
            {
                _name = name;
                _declaringType = declaringType;
                _getter = new JsonGetter(this);
            }

            public override string Name { get { return _name; } }
            public override Type DeclaringType { get { return _declaringType; } }
            public override Type ReflectedType { get { return _declaringType; } }
            public override Type PropertyType { get { return typeof(object); } }
            public override PropertyAttributes Attributes { get { return PropertyAttributes.None; } }
            public override bool CanRead { get { return true; } }
            public override bool CanWrite { get { return false; } }

            public override MethodInfo[] GetAccessors(bool nonPublic) { return new MethodInfo[] { _getter }; }
            public override MethodInfo GetGetMethod(bool nonPublic) { return _getter; }
            public override MethodInfo GetSetMethod(bool nonPublic) { return null; }
            public override ParameterInfo[] GetIndexParameters() { return new ParameterInfo[0]; }
            public override object[] GetCustomAttributes(bool inherit) { return new object[0]; }
            public override object[] GetCustomAttributes(Type attributeType, bool inherit) { return new object[0]; }
            public override bool IsDefined(Type attributeType, bool inherit) { return false; }

            public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
            {
                return Wrap(((JsonBindable)obj).Json[_name]);
            }

            public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        class JsonGetter : MethodInfo
        {
            readonly JsonProperty _property;

            public JsonGetter(JsonProperty property)
            {
                _property = property;
            }

            public override string Name { get { return "get_" + _property.Name; } }
            public override Type DeclaringType { get { return _property.DeclaringType; } }
            public override Type ReflectedType { get { return _property.DeclaringType; } }
            public override Type ReturnType { get { return typeof(object); } }
            public override MethodAttributes Attributes { get { return MethodAttributes.Public | MethodAttributes.SpecialName; } }
            public override RuntimeMethodHandle MethodHandle { get { throw new NotSupportedException(); } }
            public override ICustomAttributeProvider ReturnTypeCustomAttributes { get { return null; } }

            public override MethodInfo GetBaseDefinition() { return this; }
            public override MethodImplAttributes GetMethodImplementationFlags() { return MethodImplAttributes.IL; }
            public override ParameterInfo[] GetParameters() { return new ParameterInfo[0]; }
            public override object[] GetCustomAttributes(bool inherit) { return new object[0]; }
            public override object[] GetCustomAttributes(Type attributeType, bool inherit) { return new object[0]; }
            public override bool IsDefined(Type attributeType, bool inherit) { return false; }

            public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture)
            {
                return _property.GetValue(obj, invokeAttr, binder, parameters, culture);
            }
        }
    }
}
