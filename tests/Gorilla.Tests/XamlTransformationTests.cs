/*
 * Checks the XAML transformation pipeline by running page markup through a one-stage plan and then
 * parsing or comparing the text that comes back. The mapping tests check that mapped elements and
 * their property elements are renamed, that attributes and children are kept, and which prefixes
 * the mapped namespaces get. A recording transformation checks the order of the manager's before,
 * after, removed and replaced calls, and that a removed object's children are never visited.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UXDivers.Xaml;
using Xunit;

namespace Gorilla.Tests
{
	public class XamlTransformationTests
	{
		const string Forms = "http://xamarin.com/schemas/2014/forms";

		/// <summary>
		/// All the given transformations go into one stage named "Test", and the processed markup
		/// comes back as text.
		/// </summary>
		static string Transform (string xaml, params ITransformation[] transformations)
		{
			var plan = new TransformationPlan ();
			plan.AddStage ("Test", transformations);
			return new TransformationManager ().Process (xaml, plan);
		}

		/// <summary>
		/// The namespaces argument is put right after the x declaration, so it must begin with a
		/// space, as every caller's value does.
		/// </summary>
		static string Page (string content, string namespaces = "")
		{
			return "<ContentPage xmlns=\"" + Forms + "\" xmlns:x=\"http://schemas.microsoft.com/winfx/2009/xaml\"" + namespaces + ">"
				+ content + "</ContentPage>";
		}

		[Fact]
		public void MappedObjectsAreReplacedKeepingPropertiesAndChildren ()
		{
			var mapping = new ObjectMappingTransformation (new Dictionary<string, string> {
				{ "Demo.Controls.FancyLabel, Demo", "Xamarin.Forms.Label, Xamarin.Forms.Core" },
				{ "Xamarin.Forms.Frame, Xamarin.Forms.Core", "Demo.Controls.Card, Demo" },
			});
			var xaml = Page ("<Frame Padding=\"4\" Grid.Row=\"1\"><Frame.Content><StackLayout>"
				+ "<demo:FancyLabel x:Name=\"title\" Text=\"Hi\"><demo:FancyLabel.FontSize>20</demo:FancyLabel.FontSize></demo:FancyLabel>"
				+ "</StackLayout></Frame.Content></Frame>", " xmlns:demo=\"clr-namespace:Demo.Controls;assembly=Demo\"");

			var root = XElement.Parse (Transform (xaml, mapping));

			// The mapped Label is not put back under the Forms default namespace: it gets a new
			// prefix "mapped", declared with the target's clr-namespace and assembly.
			XNamespace mapped = root.Attribute (XNamespace.Xmlns + "mapped").Value;
			Assert.Equal ("clr-namespace:Xamarin.Forms;assembly=Xamarin.Forms.Core", mapped.NamespaceName);
			var card = root.Elements ().Single ();
			Assert.Equal (XName.Get ("Card", "clr-namespace:Demo.Controls;assembly=Demo"), card.Name);
			Assert.Equal ("4", (string)card.Attribute ("Padding"));
			Assert.Equal ("1", (string)card.Attribute ("Grid.Row"));
			// Frame.Content has to follow the rename to Card.Content in Card's namespace, while
			// the unmapped StackLayout stays in the Forms namespace.
			var label = card.Element (card.Name.Namespace + "Card.Content").Element (XName.Get ("StackLayout", Forms)).Elements ().Single ();
			Assert.Equal (mapped + "Label", label.Name);
			Assert.Equal ("title", (string)label.Attribute (XName.Get ("Name", "http://schemas.microsoft.com/winfx/2009/xaml")));
			Assert.Equal ("Hi", (string)label.Attribute ("Text"));
			Assert.Equal ("20", label.Element (mapped + "Label.FontSize").Value);
		}

		[Fact]
		public void MappedNamespaceIsDeclaredOnce ()
		{
			var mapping = new ObjectMappingTransformation (new Dictionary<string, string> {
				{ "Xamarin.Forms.Button, Xamarin.Forms.Core", "Demo.Controls.FancyLabel" },
				{ "Xamarin.Forms.Entry, Xamarin.Forms.Core", "Demo.Other.Box, Demo" },
			});
			var xaml = Page ("<StackLayout><Button /><Button /><Entry /></StackLayout>", " xmlns:mapped=\"clr-namespace:Demo.Other;assembly=Demo\"");

			var root = XElement.Parse (Transform (xaml, mapping));

			var declarations = root.Attributes ().Where (a => a.IsNamespaceDeclaration && a.Value.StartsWith ("clr-namespace:")).ToList ();
			// The page already binds "mapped" to Demo.Other, so Entry's target reuses that prefix.
			// Button's target gets the next free one, "mapped1", declared once for both Buttons.
			Assert.Equal (new[] { "mapped", "mapped1" }, declarations.Select (a => a.Name.LocalName));
			// The target type name has no assembly, so the declaration has no assembly part
			// either.
			Assert.Equal ("clr-namespace:Demo.Controls", declarations [1].Value);
			Assert.Equal (new[] { "mapped1:FancyLabel", "mapped1:FancyLabel", "mapped:Box" },
				root.Elements ().Single ().Elements ().Select (e => root.GetPrefixOfNamespace (e.Name.Namespace) + ":" + e.Name.LocalName));
		}

		/// <summary>
		/// Removes BoxViews and turns Labels into Buttons, recording what the manager calls.
		/// </summary>
		class RecordingTransformation : IBeforeObjectTransformation, IAfterObjectTransformation, INotifyObjectChanged
		{
			public readonly List<string> Calls = new List<string> ();

			public string Name { get { return "Recording"; } }

			public TransformResult BeforeObject (XamlObject xaml, TransformationState state)
			{
				// The traversed path already ends with the object being visited, as the expected
				// "before ContentPage in ContentPage" shows.
				Calls.Add ("before " + xaml.Name + " in " + string.Join ("/", state.TransversedPath.Select (o => o.Name)));
				if (xaml.Name == "BoxView") {
					return TransformResult.Remove;
				}
				if (xaml.Name == "Label") {
					// The expected output shows that the replacement keeps the attributes and
					// children, and that property elements such as Label.Margin become
					// Button.Margin.
					return TransformResult.CreateReplaceObject (state.CloneWithNewName (xaml, "Button"));
				}
				return TransformResult.Ok;
			}

			public void AfterObject (XamlObject xaml, TransformationState state)
			{
				Calls.Add ("after " + xaml.Name);
			}

			public void ObjectRemoved (XamlObject xaml, TransformationState state)
			{
				// The expected calls show that the object is already detached by the time this
				// runs.
				Calls.Add ("removed " + xaml.Name + (xaml.IsDetached ? " detached" : ""));
			}

			public void ObjectReplaced (XamlObject oldObj, XamlObject newObj, TransformationState state)
			{
				Calls.Add ("replaced " + oldObj.Name + " by " + newObj.Name);
			}
		}

		[Fact]
		public void ManagerHonoursRemoveAndReplaceInDocumentOrder ()
		{
			var recording = new RecordingTransformation ();
			var xaml = Page ("<StackLayout><BoxView><Label /></BoxView><Label Text=\"A\"><Label.Margin>2</Label.Margin><Image /></Label></StackLayout>");

			var result = Transform (xaml, recording);

			Assert.Equal (Page ("<StackLayout><Button Text=\"A\"><Button.Margin>2</Button.Margin><Image /></Button></StackLayout>"), result);
			// BoxView is removed before its inner Label is reached, so that Label gets no call and
			// BoxView gets no after call. After the replacement, the walk goes on inside the
			// Button, and after calls come innermost first, under the new name.
			Assert.Equal (new[] {
				"before ContentPage in ContentPage",
				"before StackLayout in ContentPage/StackLayout",
				"before BoxView in ContentPage/StackLayout/BoxView",
				"removed BoxView detached",
				"before Label in ContentPage/StackLayout/Label",
				"replaced Label by Button",
				"before Image in ContentPage/StackLayout/Button/Image",
				"after Image",
				"after Button",
				"after StackLayout",
				"after ContentPage",
			}, recording.Calls);
		}
	}
}
