/*
 * Writes JSON text through an IOutputFormatter: JsonWriter decides the structure and the formatter
 * decides the layout. The indented formatter breaks lines and pads each line with two spaces per
 * nesting level, while the compact one drops line breaks and padding. JsonWriter keeps a stack
 * with one ParentData per open object or array, and each new item checks the top entry to decide
 * on a comma, a line break and a quoted "name": prefix. Callers must pair every Start with its End
 * and write values only inside an open container.
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace UXDivers.Gorilla 
{
	// jsonish output with less bloat

	internal class CompactOutputFormatter : IOutputFormatter
	{
		private readonly StringBuilder _builder;

        public CompactOutputFormatter(StringBuilder builder)
        {
            _builder = builder;
        }

        public IOutputFormatter Append(char value)
        {
            _builder.Append(value);
            return this;
        }

        public IOutputFormatter Append(string value)
        {
            _builder.Append(value);
            return this;
        }

        /// <summary>
        /// Appends the text without a line break, so compact output stays on one line.
        /// </summary>
        public IOutputFormatter AppendLine(string value)
        {
			_builder.Append(value);
            return this;
        }

        public IOutputFormatter AppendLine()
        {
            return this;
        }

        public IOutputFormatter IncrementIndent()
        {
            return this;
        }

        public IOutputFormatter DecrementIndent()
        {
            return this;
        }
    }

    internal class IndentedOutputFormatter : IOutputFormatter
	{
        private const string IndentationCunck = "  ";

		private readonly StringBuilder _builder;
		private int _indentationLevel;
		/// <summary>
		/// Padding is added lazily at the first write after a line break, so the level in force at
		/// that moment applies. EndObject lowers the level before breaking the line, so its closing
		/// brace lines up with the opening one.
		/// </summary>
		private bool _beginningOfLine = true;

        public IndentedOutputFormatter(StringBuilder builder)
        {
            _builder = builder;
        }

		public IOutputFormatter Append(char value)
		{
            if (_beginningOfLine)
            {
                Indent();
            }

			_builder.Append(value);
            _beginningOfLine = false;

			return this;
		}

		public IOutputFormatter Append(string value)
		{
			if (_beginningOfLine)
            {
                Indent();
            }

			_builder.Append(value);
			_beginningOfLine = false;

            return this;
		}

		public IOutputFormatter AppendLine(string value)
		{
			if (_beginningOfLine)
            {
                Indent();
            }

			_builder.AppendLine(value); 
            _beginningOfLine = true;

            return this;
		}

		public IOutputFormatter AppendLine()
		{
			_builder.AppendLine();
            _beginningOfLine = true;

            return this;
		}

		public IOutputFormatter IncrementIndent()
		{
			_indentationLevel++;
			return this;
		}

		public IOutputFormatter DecrementIndent()
		{ 
			_indentationLevel--; 
			return this; 
		}

        /// <summary>
        /// At level 3 this writes six spaces.
        /// </summary>
        private void Indent()
        {
            for (int i = 0; i < _indentationLevel; i++)
            { 
                _builder.Append(IndentationCunck);
            }
        }
	}

	internal class JsonWriter
	{
		private readonly IOutputFormatter _outputFormetter;
		private Stack<ParentData> _isObjectStack;

        public JsonWriter(StringBuilder builder)
            : this(new IndentedOutputFormatter(builder))
        {
        }

        public JsonWriter(IOutputFormatter outputFormetter)
        {
            _outputFormetter = outputFormetter;
            _isObjectStack = new Stack<ParentData>();
        }

        public void StartObject()
        {
            StartObject(null);
        }

        /// <summary>
        /// At the root the name is ignored and only "{" is written. Inside an array no key is
        /// written; inside an object the name becomes the key. The new object ends its line at
        /// once, so its first member needs no line break of its own.
        /// </summary>
        public void StartObject(string name)
        {
            if (_isObjectStack.Count == 0)
            {
				_outputFormetter.Append("{");
				_outputFormetter.IncrementIndent();
            }
            else
            {
                ParentData data = _isObjectStack.Peek();
                if (data.ItemCount > 0)
                {
					_outputFormetter.Append(',').AppendLine();
                }
                else if (data.IsArray)
                {
                    // This is the first item of an array. Arrays leave their opening line open, so
                    // the item starts its own line here.
                    _outputFormetter.AppendLine();
                }

                if (data.IsArray)
                {
                    _outputFormetter.Append("{");
					_outputFormetter.IncrementIndent();
                }
                else
                {
					_outputFormetter.Append('"').Append(name).Append('"').Append(": {");
					_outputFormetter.IncrementIndent();
                }

                // Counting this item in the parent makes the next sibling get its comma.
                data.ItemCount++;
            }

            _outputFormetter.AppendLine();
            _isObjectStack.Push(new ParentData(true));
        }

        public void EndObject()
        {
            _isObjectStack.Pop();

			_outputFormetter.DecrementIndent();
			_outputFormetter.AppendLine().Append("}");
        }

        public void StartArray()
        {
            StartArray(null);
        }

        /// <summary>
        /// Unlike StartObject, this leaves the opening bracket's line open; the first item breaks
        /// it, and an array with no items comes out as "[]".
        /// </summary>
        public void StartArray(string name)
        {
            if (_isObjectStack.Count == 0)
            {
                _outputFormetter.AppendLine("[");
                _outputFormetter.IncrementIndent();
            }
            else
            {
                ParentData data = _isObjectStack.Peek();
                if (data.ItemCount > 0)
                {
					_outputFormetter.Append(',').AppendLine();
                }
                else if (data.IsArray)
                {
					_outputFormetter.AppendLine();
                }

                if (data.IsArray)
                {
                    _outputFormetter.Append("[");
					_outputFormetter.IncrementIndent();
                }
                else
                {
					_outputFormetter.Append('"').Append(name).Append('"').Append(": [");
					_outputFormetter.IncrementIndent();
                }

                data.ItemCount++;
            }

            _isObjectStack.Push(new ParentData(false));
        }

        public void EndArray()
        {
            _isObjectStack.Pop();

			_outputFormetter.DecrementIndent();
			// No line break comes before the bracket, so it follows the last item on that item's
			// line.
			_outputFormetter.Append("]");
        }

        private bool WithinArray { get { return _isObjectStack.Peek().IsArray; } }	

        public void AddValue(string value)
        {
            AddValue(null, value);
        }

        /// <summary>
        /// In an array the name is ignored. A null value is written as bare null whatever the
        /// quoting flag says; otherwise quoting is up to the caller, so numbers and booleans pass
        /// false.
        /// </summary>
        public void AddValue(string name, string value, bool valueRequiresQuotes = true)
        {
            ParentData data = _isObjectStack.Peek();
            if (data.ItemCount > 0)
            {
				_outputFormetter.Append(',').AppendLine();
            }
            else if (data.IsArray)
            {
				_outputFormetter.AppendLine();
            }

            if (data.IsObject)
            {
				_outputFormetter.Append('"').Append(name).Append('"').Append(": ");
            }

            if (value == null)
            {
				_outputFormetter.Append("null");
            }
            else  
            {
                if (valueRequiresQuotes)
                {
					_outputFormetter.Append('"');
                }

				_outputFormetter.Append(value);

                if (valueRequiresQuotes)
                {
					_outputFormetter.Append('"');
                }
            }

            data.ItemCount++;
        }

        public void AddIntValue(string name, int value)
        {
            AddValue(name, value.ToString(), false);
        }

        public void AddBoolValue(string name, bool value)
        {
            AddValue(name, value ? "true" : "false", false);
        }
    }

    /// <summary>
    /// Tracks one open container: whether it is an object, which needs keyed members, and how many
    /// items it already holds, which decides the comma.
    /// </summary>
    internal class ParentData
    {
        public ParentData(bool isObject)
        {
            IsObject = isObject;
        }

        public bool IsObject { get; private set; }
        public bool IsArray { get { return !IsObject; } }

        public int ItemCount { get; set; }
    }
}
