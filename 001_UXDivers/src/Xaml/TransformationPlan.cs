/*
 * Keeps an ordered list of named stages, each holding an ordered list of transformations that can
 * be edited by name or position. The transformations are cached as an array, and any edit drops
 * that cache. Clone returns read-only snapshots: a copied stage shares the source's current array
 * and has no editable list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UXDivers.Xaml
{
	class TransformationPlan
	{
		private List<Stage> _stages = null;

		public TransformationPlan()
		{
			_stages = new List<Stage>();
		}

		public Stage AddStage(string name, ITransformation[] transformations, int index = -1)
		{
			Stage stage = new Stage(name, transformations);
			// An index of -1, or one past the end, appends the stage. Any other index inserts at
			// that position and pushes later stages back.
			if (index == -1 || index >= _stages.Count)
			{
				_stages.Add(stage);
			}
			else
			{
				_stages.Insert(index, stage);
			}

			return stage;
		}

		public IReadOnlyList<Stage> Stages
		{
			get { return _stages; }
		}

		public Stage[] Clone()
		{
			// Each copy keeps only the array, so calling Add or Insert on a cloned stage throws
			// "Stage is readonly".
			return this.Stages.Select(s => new Stage(s)).ToArray();
		}

		public class Stage
		{
			/// <summary>
			/// The editable list stays null here, which is what makes a copied stage read-only. If
			/// the source is edited later, it builds a new array, so this copy keeps the old
			/// sequence.
			/// </summary>
			internal Stage(Stage stage)
			{
				this.Name = stage.Name;
				_transformationArray = stage.Transformations;
			}

			internal Stage(string name, ITransformation[] transformations)
			{
				this.Name = name;
				if (transformations == null)
				{
					_transformations = new List<ITransformation>();
				}
				else
				{
					_transformations = new List<ITransformation>(transformations);
				}
			}

			private List<ITransformation> _transformations;
			private ITransformation[] _transformationArray;

			public string Name { get; }
			/// <summary>
			/// The array is built once and then reused until the next edit sets it back to null.
			/// </summary>
			public ITransformation[] Transformations
			{
				get
				{
					if (_transformationArray == null)
					{
						_transformationArray = _transformations.ToArray();
					}

					return _transformationArray;
				}
			}


			public void Insert(ITransformation transformation, int index)
			{
				if (_transformations == null)
				{
					throw new InvalidOperationException("Stage is readonly");
				}

				_transformationArray = null;
				_transformations.Insert(index, transformation);
			}

			public void Add(ITransformation transformation)
			{
				if (_transformations == null)
				{
					throw new InvalidOperationException("Stage is readonly");
				}

				_transformationArray = null;
				_transformations.Add(transformation);
			}

			public void InsertBefore(string name, ITransformation transformation)
			{
				if (_transformations == null)
				{
					throw new InvalidOperationException("Stage is readonly");
				}

				_transformationArray = null;
				_transformations.Insert(GetIndex(name), transformation);
			}

			public void InsertAfter(string name, ITransformation transformation)
			{
				if (_transformations == null)
				{
					throw new InvalidOperationException("Stage is readonly");
				}

				_transformationArray = null;
				_transformations.Insert(GetIndex(name) + 1, transformation);
			}

			/// <summary>
			/// Searches the cached array if there is one, otherwise the list, and returns the first
			/// match by name. If no name matches, it throws ArgumentException, so InsertBefore and
			/// InsertAfter never insert at -1 or 0.
			/// </summary>
			private int GetIndex(string name)
			{
				int index = -1;

				if (_transformationArray != null)
				{
					for (int i = 0; i < _transformationArray.Length; ++i)
					{
						if (_transformationArray[i].Name == name)
						{
							index = i;
							break;
						}
					}
				}
				else
				{
					index = _transformations.FindIndex(t => t.Name == name);
				}

				if (index == -1)
				{
					throw new ArgumentException(string.Format("No transformation with name {0} was found.", name));
				}

				return index;
			}
		}
	}
}
