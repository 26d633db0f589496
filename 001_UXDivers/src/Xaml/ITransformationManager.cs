/*
 * Contracts for rewriting XAML by a transformation plan, from a string or a file, optionally
 * nested under a parent state. They include hooks run before and after each object, and
 * notifications when objects are removed or replaced.
 */
namespace UXDivers.Xaml
{
	interface ITransformation
	{
		string Name { get; }
	}

	interface ITransformationManager
	{
		string Process(string xaml, TransformationPlan plan);

		string Process(string xaml, TransformationPlan plan, TransformationState parent);

		void ProcessFile(string filePath, TransformationPlan plan);

		void ProcessFile(string filePath, TransformationPlan plan, TransformationState parent);
	}

	interface IBeforeObjectTransformation : ITransformation
	{
		/// <summary>
		/// Returns a TransformResult, while the after-hook returns nothing.
		/// </summary>
		TransformResult BeforeObject(XamlObject xaml, TransformationState state);
	}

	interface IAfterObjectTransformation : ITransformation
	{
		void AfterObject(XamlObject xaml, TransformationState state);
	}

	interface INotifyObjectChanged
	{
		void ObjectRemoved(XamlObject xaml, TransformationState state);

		void ObjectReplaced(XamlObject oldObj, XamlObject newObj, TransformationState state);
	}
}
