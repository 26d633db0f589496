/*
 * Classifies a XAML attribute string and parses its parts into small immutable analysis objects.
 * It can be a plain value, a known markup form (resource, binding, template binding, reference,
 * static member, constraint expression) or some other prefixed markup extension. Analyze is the
 * entry point: it tries ResourceRegex first, then MarkupExtensionRegex, and otherwise leaves the
 * text as a plain value. The Source and Converter of a binding are analyzed recursively into
 * further ValueAnalysis instances. ToString works the other way and rebuilds markup text from the
 * parsed parts through PrettyPrint.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace UXDivers.Xaml
{
	internal class ValueAnalysis
	{

		/// <summary>
		/// Group 1 is the keyword of a recognized form and group 2 is everything after it up to the
		/// closing brace. The pattern is anchored at both ends, so the whole string must be one
		/// brace expression.
		/// </summary>
		static readonly Regex ResourceRegex = new Regex (@"^\s*(?:{\s*(StaticResource|DynamicResource|Binding|TemplateBinding|x:Static|x:Reference|ConstraintExpression))((?:.|[\s\S])*)\s*}\s*$");
		/// <summary>
		/// Matches "{alias:Class ...}": group 1 is the alias, group 2 the class, then optionally
		/// group 3 (one bare argument) or group 4 (a comma-separated list of key=value pairs);
		/// "{local:MyExt Key=Value}" gives alias "local", class "MyExt" and group 4 "Key=Value".
		/// </summary>
		static readonly Regex MarkupExtensionRegex = new Regex(@"^\s*(?:{\s*([^,.:;=\s\0\n\r\t]+))\s*:\s*([^,.:;=\s\0\n\r\t]+)(?:[\s\n\t\r]+(?:([^,:;=\s\0\n\r\t]+)|([^,:;=\s\0\n\r\t]+\s*=\s*[^,:;=\s\0\n\r\t]+(?:[\s\n\t\r]*,[\s\n\t\r]*[^,:;=\s\0\n\r\t]+\s*=\s*[^,:;=\s\0\n\r\t]+)*)))?[\s\n\t\r]*}\s*$");
		static readonly Regex NewLineRegex = new Regex (@"");

		/// <summary>
		/// TemplateBinding sets IsBinding as well as IsTemplateBinding, and a resource sets
		/// IsResource plus one of IsStaticResource or IsDynamicResource. IsValue is true only for
		/// text that neither regex matched, or for CreateObjectValue.
		/// </summary>
		public bool IsValue { get; private set; }
		public bool IsObject { get; private set; }
		public bool IsMarkupExtension { get; private set; }
		public bool IsResource { get; private set; }
		public bool IsReference { get; private set; }
		public bool IsStaticResource { get; private set; }
		public bool IsDynamicResource { get; private set; }
		public bool IsStatic { get; private set; }
		public bool IsBinding { get; private set; }
		public bool IsTemplateBinding { get; private set; }
		public bool IsConstraint { get; private set; }

		public bool HasErrors { get; private set; }
		public string ErrorMessage { get; private set; }
		public string Value { get; private set; }
		public IReadOnlyList<XamlObject> ValueObjects {get;private set;}
		public MarkupExtensionAnaylysis MarkupExtension{ get; private set; }
		public BindingAnalysis Binding { get; private set; }
		public string ResourceName { get; private set; }
		public string ReferencedElement { get; private set; }
		public ConstraintAnalysis Constraint  { get; private set; }
		public StaticAnaylysis Static  { get; private set; }

		/// <summary>
		/// All the Is flags stay false, so PrettyPrint writes nothing for an error result.
		/// </summary>
		public static ValueAnalysis CreateError(string errorMessage)
		{
			return new ValueAnalysis {HasErrors = true, ErrorMessage = errorMessage};
		}

		public static ValueAnalysis CreateStatic(string className, string namespaceAlias, string member)
		{
			return new ValueAnalysis { IsStatic = true, Static = StaticAnaylysis.Create (namespaceAlias, className, member) };
		}

		/// <summary>
		/// Value stays null here, so ToString returns null for an analysis made this way.
		/// </summary>
		public static ValueAnalysis CreateObjectValue(IReadOnlyList<XamlObject> objs)
		{
			return new ValueAnalysis { IsValue = true, ValueObjects=objs };
		}

		/// <summary>
		/// Only the binding flags and a rebuilt BindingAnalysis carry over. Path, StringFormat,
		/// Converter, ConverterParameter and Mode are reused from this binding, and only Source is
		/// replaced.
		/// </summary>
		public ValueAnalysis CloneWithSource(ValueAnalysis source)
		{
			if (!IsBinding) {
				throw new InvalidOperationException ("The value must be a binding.");
			}
			var newBinding = Binding.CloneWithSource (source);

			return new ValueAnalysis { IsBinding = IsBinding, IsTemplateBinding= IsTemplateBinding, Binding =newBinding };
		}

		public override string ToString ()
		{
			if (IsValue) {
				return Value;
			}
			var builder = new StringBuilder ();
			PrettyPrint (this, builder);
			return builder.ToString ();
		}

		/// <summary>
		/// IsValue appends the raw Value. Otherwise the first kind that applies is written as
		/// markup and the method returns.
		/// </summary>
		static void PrettyPrint(ValueAnalysis v, StringBuilder builder)
		{
			if (v.IsValue) {
				builder.Append (v.Value);
			}
			if (v.IsMarkupExtension) {
				var me = v.MarkupExtension;
				builder.Append ('{').Append (me.NamespaceAlias).Append (':').Append (me.ClassName);
				if (me.Parameters != null) {
					builder.Append (' ').Append (me.Parameters);
				}
				builder.Append ('}');
				return;
			}
			if (v.IsResource) {
				if (v.IsStaticResource) {
					builder.Append ("{StaticResource ").Append (v.ResourceName).Append ('}');
				} else {
					builder.Append ("{DynamicResource ").Append (v.ResourceName).Append ('}');
				}
				return;
			}
			if (v.IsBinding) {
				builder.Append (v.IsTemplateBinding ? "{TemplateBinding " : "{Binding ");
				var b = v.Binding;
				// first records that a component has already been written, so the next one needs a
				// ", " separator; Path and Mode set give "{Binding Path=Name, Mode=TwoWay}".
				bool first=false;
				if (b.Path != null) {
					builder.Append ("Path=").Append (b.Path);
					first = true;
				}
				if (b.Source != null) {
					if (first)
						builder.Append (", ");
					builder.Append ("Source=");
					// Source and Converter are themselves analyses, so they are printed
					// recursively, for example "Source={x:Reference page}".
					PrettyPrint (b.Source, builder);
					first = true;
				}
				if (b.StringFormat != null) {
					if (first)
						builder.Append (", ");
					// StringFormat is wrapped in single quotes, the same delimiters Analyze
					// extracts it from.
					builder.Append ("StringFormat='");
					builder.Append(b.StringFormat);
					builder.Append ("'");
					first = true;
				}
				if (b.Converter != null) {
					if (first)
						builder.Append (", ");
					builder.Append ("Converter=");
					PrettyPrint (b.Converter, builder);
					first = true;
				}
				if (b.ConverterParameter != null) {
					if (first)
						builder.Append (", ");
					builder.Append ("ConverterParameter=");
					builder.Append (b.ConverterParameter);
					first = true;
				}

				if (b.Mode != null) {
					if (first)
						builder.Append (", ");
					builder.Append ("Mode=");
					builder.Append (b.Mode);
					first = true;
				}

				builder.Append ('}');
				return;
			}
			if (v.IsReference) {
				builder.Append ("{x:Reference ").Append (v.ReferencedElement).Append ('}');
				return;
			}
			if (v.IsStatic) {
				var s = v.Static;
				builder.Append ("{x:Static ");
				if (s.NamespaceAlias != null) {
					builder.Append (s.NamespaceAlias).Append (':');
				}
				// Class and member are joined with '.', which reverses the split that Analyze
				// makes at the first dot.
				builder.Append(s.ClassName).Append('.').Append(s.MemberPart).Append('}');
				return;
			}
			if (v.IsConstraint) {
				builder.Append ("{ConstraintExpression ");
				var c = v.Constraint;
				bool first = false;
				if (c.Type != null) {
					builder.Append ("Type=").Append(c.Type);
					first = true;
				}
				if (c.ElementName != null) {
					if (first)
						builder.Append (", ");
					builder.Append ("ElementName=").Append (c.ElementName);
					first = true;
				}
				if (c.Property != null) {
					if (first)
						builder.Append (", ");
					builder.Append ("Property=").Append (c.Property);
					first = true;
				}
				if (c.Factor != null) {
					if (first)
						builder.Append (", ");
					builder.Append ("Factor=").Append (c.Factor);
					first = true;
				}
				if (c.Constant != null) {
					if (first)
						builder.Append (", ");
					builder.Append ("Constant=").Append (c.Constant);
				}
				builder.Append ('}');
				return;
			}
		}

		public static ValueAnalysis Analyze(string propertyValue)
		{
			// Starts as a plain value holding the raw text; it is returned that way only when
			// neither regex matches.
			var a = new ValueAnalysis { IsValue = true, Value = propertyValue };
			var matches = ResourceRegex.Matches (propertyValue);
			if (matches.Count == 1) {
				a.IsValue = false;
				var m = matches[0];
				var typeName = m.Groups [1].Value;
				if (typeName == "StaticResource") {
					a.IsResource = true;
					a.IsStaticResource = true;
				} else if (typeName == "DynamicResource") {
					a.IsResource = true;
					a.IsDynamicResource = true;
				} else if (typeName == "Binding") {
					a.IsBinding = true;
				} else if (typeName == "TemplateBinding") {
					a.IsBinding = true;
					a.IsTemplateBinding = true;
				} else if (typeName == "x:Reference") {
					a.IsReference = true;
				} else if (typeName == "x:Static"){
					a.IsStatic = true;
				} else if (typeName == "ConstraintExpression"){
					a.IsConstraint = true;
				}

				// The trimmed text after the keyword, for example "Path=Name, Mode=TwoWay" for
				// "{Binding Path=Name, Mode=TwoWay}".
				var rvalue = m.Groups [2].Value.Trim();
				rvalue = NewLineRegex.Replace (rvalue, "");
				if (a.IsResource) {
					a.ResourceName = rvalue;
				} else if (a.IsBinding) {
					//binding
					string stringFormat = null;
					// A quoted StringFormat is cut out first, between the first and last single
					// quote, so commas or equals signs inside it don't break the split below.
					// "Path=Price, StringFormat='{0:C}'" yields the format "{0:C}" and leaves
					// "Path=Price, StringFormat=". A lone quote is a syntax error.
					var formatB = rvalue.IndexOf ("'", StringComparison.Ordinal);
					if (formatB != -1) {
						
						var formatE = rvalue.LastIndexOf ("'", StringComparison.Ordinal);
						if (formatB == formatE) {
							return CreateError(
								string.Format("Syntax error in binding definition {0}", propertyValue));	
						}
						stringFormat = rvalue.Substring(formatB + 1, formatE - formatB - 1);
						//remove stringFormat definition from rvalue
						rvalue = rvalue.Substring (0,formatB) + rvalue.Substring(formatE+1);
					}
					string path = null;
					ValueAnalysis sourceAnalysis = null;
					ValueAnalysis converterAnalysis = null;
					string converterParameter = null;
					string mode = null;
					// Each comma-separated part is either a bare path or a key=value pair. A later
					// part overwrites an earlier one with the same key, and only the text between
					// the first and second '=' is taken as the value.
					foreach (var rcomponent in rvalue.Split (','))
					{
						//local value, might not have subtext
						var rsubcomponent = rcomponent.Split ('=');
						// A part without '=' is the positional path, as in "{Binding Name}".
						if (rsubcomponent.Length == 1) {
							path = rsubcomponent [0].Trim ();
							continue;
						}
						var item = rsubcomponent [0].Trim ();
						if (item == "Path") {
							path = rsubcomponent [1].Trim ();
						} else if (item == "Source") {
							if (a.IsTemplateBinding) {
								return CreateError (
									string.Format (
										"Source cannot be defined on a TemplateBinding ({0}).",
										propertyValue));
							}
							sourceAnalysis = Analyze (rsubcomponent [1].Trim ());
						} else if (item == "Converter") {
							converterAnalysis = Analyze (rsubcomponent [1].Trim ());
						} else if (item == "ConverterParameter") {
							converterParameter = rsubcomponent [1].Trim ();
						} else if (item == "Mode") {
							mode = rsubcomponent [1].Trim ();
						} else if (item != "StringFormat") {
							return CreateError(string.Format("Unknown Binding component named {0} found in binding ({1}).",
								item, propertyValue));
						}
					}

					a.Binding = BindingAnalysis.Create (path, sourceAnalysis, stringFormat, converterAnalysis, converterParameter, mode);
				} else if (a.IsReference) {
					// Accepts either "{x:Reference myLabel}" or "{x:Reference Name=myLabel}"; any
					// other key is an error.
					var subComponents = rvalue.Split ('=');
					if (subComponents.Length == 1) {
						a.ReferencedElement = subComponents [0].Trim ();
					} else {
						var item = subComponents [0].Trim ();
						if (item == "Name") {
							a.ReferencedElement = subComponents [1].Trim ();
						} else
							return CreateError(
								string.Format("Unknown x:Reference component named {0} found in reference {1}",
									item, propertyValue));
					}

				} else if (a.IsConstraint) {
					string type = null;
					string elementName = null;
					string property = null;
					string factor = null;
					string constant = null;
					// Every part must be exactly one key=value pair. "Type=RelativeToParent,
					// Property=Width, Factor=0.5" sets three fields and leaves ElementName and
					// Constant null.
					foreach (var comp in rvalue.Split (',')) {
						//local value, might not have subtext
						var subC = comp.Split ('=');
						if (subC.Length == 2) {
							var item = subC [0].Trim ();
							var value = subC [1].Trim();

							if (item == "Type") {
								type = value;
							} else if (item == "ElementName") {
								elementName = value;
							}  else if (item == "Property") {
								property = value;
							}  else if (item == "Factor") {
								factor = value;
							}  else if (item == "Constant") {
								constant = value;
							} else {
								return CreateError(string.Format("Unknown ConstraintExpression component named {0} found at expression {1} ",
									item, propertyValue));
							}
						} else {
							return CreateError(string.Format("Invalid ConstraintExpression structure ({0})", propertyValue));						
						}

					}
					a.Constraint = ConstraintAnalysis.Create (type, elementName, factor, property, constant);
				} else if (a.IsStatic) {
					string namespaceAlias = null;
					string className = null;
					string memberPart = null;
					// "local:Colors.Red" gives alias "local", class "Colors" and member "Red";
					// without a colon the alias stays null.
					var nsc = rvalue.Split (':');
					if (nsc.Length > 1) {
						namespaceAlias = nsc [0];
						memberPart = nsc [1];
					} else {
						memberPart = nsc [0];
					}

					// The split is at the first dot, so "A.B.C" gives class "A" and member "B.C".
					// Text with no dot at all is an error.
					var idx = memberPart.IndexOf ('.');
					if (idx == -1) {
						return CreateError (string.Format ("Invalid x:Static structure ({0})", propertyValue));
					}
					className = memberPart.Substring (0, idx);
					memberPart = memberPart.Substring (idx + 1);
					a.Static = StaticAnaylysis.Create (namespaceAlias, className, memberPart);
				}
			} else {
				if (matches.Count > 1) {
					return CreateError(string.Format("Multiple markup matches, {0}", propertyValue));					
				}
				// Reached only when ResourceRegex found nothing, so the recognized keywords never
				// get here. "{x:Null}" would get here, giving alias "x" and class "Null" with no
				// parameters.
				matches = MarkupExtensionRegex.Matches (propertyValue);
				if (matches.Count == 1) {
					var m = matches[0];
					a.IsValue = false;
					a.IsMarkupExtension = true;
					string parameters=null;

					// Parameters stay null when neither group matched. Group 3 holds a single bare
					// argument and group 4 the key=value list.
					if (m.Groups [3].Success) {
						parameters = m.Groups [3].Value;
					} else if (m.Groups [4].Success) {
						//type per attributes
						parameters = m.Groups [4].Value;
					} 

					var nsAlias = m.Groups [1].Value;
					var typeName = m.Groups [2].Value;
					a.MarkupExtension = MarkupExtensionAnaylysis.Create (nsAlias, typeName, parameters);
				}
			}

			return a;
		}
	}

	/// <summary>
	/// Parsed parts of a binding: Source and Converter are nested analyses and the other parts are
	/// raw text.
	/// </summary>
	internal class BindingAnalysis{

		public string Path { get; private set; }
		public ValueAnalysis Source { get; private set; }
		public string StringFormat { get; private set; }
		public ValueAnalysis Converter { get; private set; }
		public string ConverterParameter { get; private set; }
		public string Mode { get; private set; }

		internal static BindingAnalysis Create(string path, ValueAnalysis source, string format, ValueAnalysis converter, string converterParameter, string mode)
		{
			return new BindingAnalysis {
				Path = path,
				Source = source,
				StringFormat = format,
				Converter = converter,
				ConverterParameter = converterParameter,
				Mode = mode
			};
		}

		internal BindingAnalysis CloneWithSource(ValueAnalysis source)
		{
			return new BindingAnalysis {
				Path = Path,
				Source = source,
				StringFormat = StringFormat,
				Converter = Converter,
				ConverterParameter = ConverterParameter,
				Mode = Mode
			};
		}
	}

	internal class ConstraintAnalysis{
		public string Type { get; private set; }
		public string ElementName { get; private set; }
		public string Factor { get; private set; }
		public string Property { get; private set; }
		public string Constant { get; private set; }

		internal static ConstraintAnalysis Create(string type, string elementName, string factor, string property, string constant)
		{
			return new ConstraintAnalysis {
				Type = type,
				ElementName = elementName,
				Factor = factor,
				Property = property,
				Constant = constant
			};
		}
	}

	/// <summary>
	/// Parts of an x:Static value; NamespaceAlias is null when the markup had no alias prefix.
	/// </summary>
	internal class StaticAnaylysis{
		public string NamespaceAlias { get; private set; }
		public string ClassName { get; private set; }
		public string MemberPart { get; private set; }

		internal static StaticAnaylysis Create(string ns, string className, string memberPart)
		{
			return new StaticAnaylysis {
				NamespaceAlias = ns,
				ClassName = className,
				MemberPart = memberPart
			};
		}
	}

	/// <summary>
	/// Parts of a prefixed markup extension; Parameters keeps the argument text unparsed.
	/// </summary>
	internal class MarkupExtensionAnaylysis{
		public string NamespaceAlias{ get; private set;}
		public string ClassName{ get; private set;}
		public string Parameters { get; private set;}

		internal static MarkupExtensionAnaylysis Create(string alias, string className, string paramters)
		{
			return new MarkupExtensionAnaylysis {
				NamespaceAlias = alias,
				ClassName = className,
				Parameters = paramters
			};
		}
	}
}
