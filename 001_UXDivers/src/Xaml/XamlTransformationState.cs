/*
 * Holds the per-document context a XAML transformation step runs with: the document, a parent
 * state, a logger and fatal-error status. Abstract members supply the path of visited objects,
 * services and a key/value store. Namespace lookup and cloning go through the injected
 * IXamlManager. TransformResult is what a step hands back: keep the object, remove it, or replace
 * it.
 */
using UXDivers.Utils;
using System.Collections.Generic;
using System;

namespace UXDivers.Xaml
{
	internal abstract class TransformationState
	{

		readonly IXamlManager _services;

		public TransformationState(XamlDocument currentDocument, TransformationState parentState, IXamlManager xamlServices, ILogger logger)
		{
			CurrentDocument = currentDocument;
			ParentState = parentState;
			Logger = logger;
			_services = xamlServices;
		}

		public XamlDocument CurrentDocument { get; }
		public TransformationState ParentState { get; }
		public ILogger Logger {get;}
		

		public bool HasFatalErrors { get; private set; }
		public string Error { get; private set; }

		/// <summary>
		/// A later call overwrites Error, so only the last message is kept. HasFatalErrors is never
		/// reset once set.
		/// </summary>
		public void MarkHasFatalErrors(string error)
		{
			HasFatalErrors = true;
			Error = error;
		}
		public abstract XamlObject TransversedPathTop ();

		public abstract IEnumerable<XamlObject> TransversedPath { get; }

		public abstract TService GetService<TService> () where TService : class;

		public XmlNamespace GetNamespace(string alias) { 
			return CurrentDocument.GetLocalNamespace (alias); 
		}

		/// <summary>
		/// The probe namespace has no alias, so only namespace and assembly decide the match
		/// against existing declarations. With create set and no match, a new declaration is added
		/// under a free alias built from "mapped", for example "mapped1" when "mapped" is taken.
		/// </summary>
		public XmlNamespace GetNamespace(string ns, string assembly, bool create=false) { 
			var newNs = _services.CreateNamespace (null, ns, assembly);
			foreach (var n in CurrentDocument.GetNamespaceDeclarations ()) {
				if (n.IsEqual (newNs)) {
					return n;
				}			
			}
			if (!create)
				return null;
			
			var nameGenerator = GetXmlNamespaceNameGenerator ();
			newNs = _services.CreateNamespace (nameGenerator.GetUnique("mapped"), ns, assembly);
			CurrentDocument.AddNamespace (newNs);
			return newNs;
		}

		/// <summary>
		/// Creates a new XamlObject from an existing one with a new Name.
		/// </summary>
		/// <returns>The with new name.</returns>
		/// <param name="obj">Object.</param>
		/// <param name="name">New Name.</param>
		public XamlObject CloneWithNewName(XamlObject obj, string name)
		{
			return _services.CloneWithNewName (obj, name);
		}

		/// <summary>
		/// Creates a new XamlObject from an existing one with a new Name and Xml namespace.
		/// </summary>
		/// <returns>The with new name and namespace.</returns>
		/// <param name="obj">Object.</param>
		/// <param name="name">New Name.</param>
		/// <param name="ns">New Namespace.</param>
		public XamlObject CloneWithNewNameAndNamespace(XamlObject obj, string name, XmlNamespace ns)
		{
			return _services.CloneWithNewNameAndNamespace (obj, name, ns);
		}

		public abstract bool SaveValue (string key, object value, bool replace=false);

		public abstract bool TryGetValue<TValue>(string key, out TValue value);

		public abstract bool SaveValue<TScope>(string key, object value, bool replace=false)
			where TScope : class;

		public abstract bool TryGetValue<TScope, TValue>(string key, out TValue value)
			where TScope : class;

		/// <summary>
		/// Built fresh from the current declarations on each call. Register throws
		/// ArgumentException if two declarations share an alias.
		/// </summary>
		UniqueNameGenerator GetXmlNamespaceNameGenerator()
		{
			var nameGenerator = new UniqueNameGenerator ();
			foreach (var ns in CurrentDocument.GetNamespaceDeclarations()) {
				nameGenerator.Register (ns.LocalAlias);
			}
			return nameGenerator;
		}
	}
	/// <summary>
	/// What happens to an object after a step: Ok keeps it, Remove deletes it, and
	/// CreateReplaceObject swaps in another. Ok and Remove are shared instances whose private
	/// setters keep them unchanged.
	/// </summary>
	internal class TransformResult {

		TransformResult()
		{ }

		public static TransformResult CreateReplaceObject(XamlObject obj)
		{
			return new TransformResult { NewXamlObject = obj };
		}

		public static readonly TransformResult Ok = new TransformResult ();
		public static readonly TransformResult Remove =  new TransformResult { RemoveObject = true };

		public bool RemoveObject { get; private set; }

		/// <summary>
		/// Derived from NewXamlObject, so CreateReplaceObject(null) behaves like Ok.
		/// </summary>
		public bool ReplaceObject {
			get { return NewXamlObject != null; }
		}

		public XamlObject NewXamlObject { get; private set; }
	}
}
