using System;
using System.Collections.Generic;
using System.Linq;
using UXDivers.Utils;

namespace UXDivers.Xaml
{
	/// <summary>
	/// Runs each stage of a plan over the whole document, walking the objects in document order.
	/// </summary>
	internal class TransformationManager : ITransformationManager
	{
		readonly IXamlManager _xamlManager;
		readonly ILogger _logger;

		public TransformationManager () : this (new XamlManager (), new LoggerWrapper ())
		{
		}

		public TransformationManager (IXamlManager xamlManager, ILogger logger)
		{
			_xamlManager = xamlManager;
			_logger = logger;
		}

		public string Process (string xaml, TransformationPlan plan)
		{
			return Process (xaml, plan, null);
		}

		public string Process (string xaml, TransformationPlan plan, TransformationState parent)
		{
			var document = _xamlManager.Read (xaml);
			Run (document, plan, parent);
			return document.GetXml ();
		}

		public void ProcessFile (string filePath, TransformationPlan plan)
		{
			ProcessFile (filePath, plan, null);
		}

		public void ProcessFile (string filePath, TransformationPlan plan, TransformationState parent)
		{
			var document = _xamlManager.ReadFile (filePath);
			Run (document, plan, parent);
			_xamlManager.SaveFile (document, filePath);
		}

		/// <summary>
		/// A fatal error marked by a transformation ends the walk and is thrown.
		/// </summary>
		void Run (XamlDocument document, TransformationPlan plan, TransformationState parent)
		{
			var state = new DocumentTransformationState (document, parent, _xamlManager, _logger);
			foreach (var stage in plan.Stages) {
				_logger.VerboseFormat ("[TransformationManager] Running stage '{0}'.", stage.Name);
				Visit (document.RootObject, stage.Transformations, state);
				if (state.HasFatalErrors) {
					throw new InvalidOperationException (state.Error);
				}
			}
		}

		/// <summary>
		/// The BeforeObject steps run in order; a removed object ends there, a replaced one goes on
		/// as its replacement. Then the children are walked, then the AfterObject steps run.
		/// </summary>
		void Visit (XamlObject obj, ITransformation[] transformations, DocumentTransformationState state)
		{
			if (state.HasFatalErrors) {
				return;
			}
			state.Push (obj);
			try {
				foreach (var before in transformations.OfType<IBeforeObjectTransformation> ()) {
					var result = before.BeforeObject (obj, state);
					if (result.RemoveObject) {
						obj.Remove ();
						foreach (var notify in transformations.OfType<INotifyObjectChanged> ()) {
							notify.ObjectRemoved (obj, state);
						}
						return;
					}
					if (result.ReplaceObject) {
						var newObj = result.NewXamlObject;
						obj.Replace (newObj);
						foreach (var notify in transformations.OfType<INotifyObjectChanged> ()) {
							notify.ObjectReplaced (obj, newObj, state);
						}
						obj = newObj;
						state.Pop ();
						state.Push (obj);
					}
				}
				foreach (var property in obj.GetObjectProperties ().ToList ()) {
					foreach (var child in property.ValueNodes) {
						Visit (child, transformations, state);
					}
				}
				foreach (var after in transformations.OfType<IAfterObjectTransformation> ()) {
					after.AfterObject (obj, state);
				}
			} finally {
				state.Pop ();
			}
		}
	}

	/// <summary>
	/// The state of one run: the objects walked from the root to the current one, the services
	/// (the markup manager and the logger), and values saved by key, optionally scoped by a type.
	/// Services and values not found here are looked up in the parent state.
	/// </summary>
	internal class DocumentTransformationState : TransformationState
	{
		readonly List<XamlObject> _path = new List<XamlObject> ();
		readonly Dictionary<Type, object> _services = new Dictionary<Type, object> ();
		readonly Dictionary<Tuple<Type, string>, object> _values = new Dictionary<Tuple<Type, string>, object> ();

		public DocumentTransformationState (XamlDocument currentDocument, TransformationState parentState, IXamlManager xamlServices, ILogger logger)
			: base (currentDocument, parentState, xamlServices, logger)
		{
			_services [typeof (IXamlManager)] = xamlServices;
			_services [typeof (ILogger)] = logger;
		}

		internal void Push (XamlObject obj)
		{
			_path.Add (obj);
		}

		internal void Pop ()
		{
			_path.RemoveAt (_path.Count - 1);
		}

		public override XamlObject TransversedPathTop ()
		{
			return _path.Count > 0 ? _path [_path.Count - 1] : null;
		}

		public override IEnumerable<XamlObject> TransversedPath {
			get { return _path; }
		}

		public override TService GetService<TService> ()
		{
			object service;
			if (_services.TryGetValue (typeof (TService), out service)) {
				return (TService)service;
			}
			return ParentState != null ? ParentState.GetService<TService> () : null;
		}

		public override bool SaveValue (string key, object value, bool replace = false)
		{
			return Save (null, key, value, replace);
		}

		public override bool TryGetValue<TValue> (string key, out TValue value)
		{
			if (TryGet (null, key, out value)) {
				return true;
			}
			return ParentState != null && ParentState.TryGetValue (key, out value);
		}

		public override bool SaveValue<TScope> (string key, object value, bool replace = false)
		{
			return Save (typeof (TScope), key, value, replace);
		}

		public override bool TryGetValue<TScope, TValue> (string key, out TValue value)
		{
			if (TryGet (typeof (TScope), key, out value)) {
				return true;
			}
			return ParentState != null && ParentState.TryGetValue<TScope, TValue> (key, out value);
		}

		/// <summary>
		/// A value already saved under the key is kept unless replace is true.
		/// </summary>
		bool Save (Type scope, string key, object value, bool replace)
		{
			var scopedKey = Tuple.Create (scope, key);
			if (!replace && _values.ContainsKey (scopedKey)) {
				return false;
			}
			_values [scopedKey] = value;
			return true;
		}

		bool TryGet<TValue> (Type scope, string key, out TValue value)
		{
			object saved;
			if (_values.TryGetValue (Tuple.Create (scope, key), out saved) && saved is TValue) {
				value = (TValue)saved;
				return true;
			}
			value = default (TValue);
			return false;
		}
	}
}
