/*
 * Compiles a formula's text once, when the text is set, into a flat list of tokens, and runs that
 * list on a value stack each time the formula is evaluated. The Parser walks the text by recursive
 * descent and appends each operand before its operator, so evaluation needs no precedence rules.
 * Variant carries every value and handles the conversions and widenings that the operators need.
 * Functions live in one static table shared by every formula and are looked up by name only at
 * evaluation, so a formula may be compiled before its functions are registered. Each call checks
 * and converts its arguments through the function's FunctionInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ProtoBuf;

/// <summary>
/// A formula from the game data, such as an unlock requirement or a custom requirement of a card.
/// The data holds the formula as text (field 1); it is compiled once into a stream of tokens in
/// reverse Polish notation, which RPNEvaluate runs on a stack.
///
/// Grammar (lowest precedence first):
///   or:      and { ("||" | "or") and }
///   and:     not { ("&amp;&amp;" | "and") not }
///   not:     ("!" | "not") not | compare
///   compare: sum [ ("==" | "!=" | "&lt;" | "&lt;=" | "&gt;" | "&gt;=") sum ]
///   sum:     product { ("+" | "-") product }
///   product: unary { ("*" | "/" | "%") unary }
///   unary:   "-" unary | primary
///   primary: number | 'string' | "string" | true | false | name "(" [ or { "," or } ] ")" | "(" or ")"
/// A number with a '.' or an 'f' suffix is a float, one with an 'L' suffix a long, any other an int.
/// Functions are the ones registered with RegisterFunction.
/// </summary>
[ProtoContract]
public class ProtoExpression
{
	/// <summary>
	/// No implicit conversion below produces Any or AnyNumeric. They serve as declared argument and
	/// return types in FunctionInfo, where ConvertTo leaves the value as it is.
	/// </summary>
	public enum VariantType
	{
		Any,
		AnyNumeric,
		Bool,
		Int,
		Long,
		Float,
		Double,
		String
	}

	/// <summary>
	/// A value of a formula: a bool, a number of one of four widths, or a string.
	/// </summary>
	public struct Variant
	{
		public VariantType type;
		/// <summary>
		/// Bool, Int and Long keep their value in _long, with a bool stored as 1 or 0. Float and
		/// Double keep theirs in _double, and String in _string. The other two fields stay at their
		/// defaults.
		/// </summary>
		private long _long;
		private double _double;
		private string _string;

		public static implicit operator Variant(bool value)
		{
			return new Variant { type = VariantType.Bool, _long = value ? 1 : 0 };
		}

		public static implicit operator Variant(int value)
		{
			return new Variant { type = VariantType.Int, _long = value };
		}

		public static implicit operator Variant(long value)
		{
			return new Variant { type = VariantType.Long, _long = value };
		}

		public static implicit operator Variant(float value)
		{
			// A float is held widened to double. ToObject, ToString and the float conversion
			// narrow it back, so 0.1f prints as 0.1 rather than as the double's longer digits.
			return new Variant { type = VariantType.Float, _double = value };
		}

		public static implicit operator Variant(double value)
		{
			return new Variant { type = VariantType.Double, _double = value };
		}

		public static implicit operator Variant(string value)
		{
			return new Variant { type = VariantType.String, _string = value };
		}

		public bool IsNumeric
		{
			// Invoke uses this to reject bools and strings passed where AnyNumeric is declared.
			get { return type == VariantType.Int || type == VariantType.Long || type == VariantType.Float || type == VariantType.Double; }
		}

		private bool IsIntegral
		{
			get { return type == VariantType.Int || type == VariantType.Long || type == VariantType.Bool; }
		}

		public static explicit operator bool(Variant v)
		{
			switch (v.type)
			{
			case VariantType.String:
				// The string must spell a bool the way bool.Parse accepts it, such as 'true' or
				// 'False' in any case. A string such as '1' throws FormatException.
				return bool.Parse(v._string);
			case VariantType.Float:
			case VariantType.Double:
				return v._double != 0.0;
			default:
				return v._long != 0;
			}
		}

		public static explicit operator long(Variant v)
		{
			switch (v.type)
			{
			case VariantType.String:
				return long.Parse(v._string, CultureInfo.InvariantCulture);
			case VariantType.Float:
			case VariantType.Double:
				// The cast drops the fraction toward zero: 2.9 gives 2 and -2.9 gives -2.
				return (long)v._double;
			default:
				return v._long;
			}
		}

		public static explicit operator int(Variant v)
		{
			// Goes through long, so a string source is parsed and a float source is truncated
			// before the narrowing.
			return (int)(long)v;
		}

		public static explicit operator double(Variant v)
		{
			switch (v.type)
			{
			case VariantType.String:
				return double.Parse(v._string, CultureInfo.InvariantCulture);
			case VariantType.Float:
			case VariantType.Double:
				return v._double;
			default:
				// Bool, Int and Long widen from _long, so a bool gives 1 or 0.
				return v._long;
			}
		}

		public static explicit operator float(Variant v)
		{
			return (float)(double)v;
		}

		public static explicit operator string(Variant v)
		{
			return v.ToString();
		}

		public static explicit operator CommonExpressionType(Variant v)
		{
			return new CommonExpressionType(v.ToObject());
		}

		/// <summary>
		/// The value boxed as its own type.
		/// </summary>
		public object ToObject()
		{
			switch (type)
			{
			case VariantType.Bool:
				return _long != 0;
			case VariantType.Int:
				return (int)_long;
			case VariantType.Long:
				return _long;
			case VariantType.Float:
				return (float)_double;
			case VariantType.Double:
				return _double;
			default:
				return _string;
			}
		}

		/// <summary>
		/// Converts the value to the given type; Any and AnyNumeric leave it as it is.
		/// </summary>
		public Variant ConvertTo(VariantType targetType)
		{
			// Each case goes through an explicit operator and then back through an implicit one.
			// Converting the string '42' to Int parses it as a long and narrows it, and a Float
			// target rounds the value to float precision.
			switch (targetType)
			{
			case VariantType.Bool:
				return (bool)this;
			case VariantType.Int:
				return (int)this;
			case VariantType.Long:
				return (long)this;
			case VariantType.Float:
				return (float)this;
			case VariantType.Double:
				return (double)this;
			case VariantType.String:
				return (string)this;
			default:
				return this;
			}
		}

		/// <summary>
		/// Widens both values to the wider of their two types (Int, Long, Float, Double; a bool counts
		/// as an Int) and returns that type.
		/// </summary>
		public static VariantType BinaryNumericPromotion(ref Variant a, ref Variant b)
		{
			// Ties keep a's type. Bool, String and the two Any types all rank 1, the same as Int.
			VariantType result = Rank(a.type) >= Rank(b.type) ? a.type : b.type;
			// When the winning type is Bool or String, the pair falls back to Int, so a string
			// operand is parsed as a long: '5' < 10 compares 5 with 10.
			if (result == VariantType.Bool || result == VariantType.String)
			{
				result = VariantType.Int;
			}
			a = a.ConvertTo(result);
			b = b.ConvertTo(result);
			return result;
		}

		private static int Rank(VariantType t)
		{
			switch (t)
			{
			case VariantType.Long:
				return 2;
			case VariantType.Float:
				return 3;
			case VariantType.Double:
				return 4;
			default:
				return 1;
			}
		}

		public override string ToString()
		{
			switch (type)
			{
			case VariantType.Bool:
				return _long != 0 ? "True" : "False";
			case VariantType.Int:
			case VariantType.Long:
				return _long.ToString(CultureInfo.InvariantCulture);
			case VariantType.Float:
				return ((float)_double).ToString(CultureInfo.InvariantCulture);
			case VariantType.Double:
				return _double.ToString(CultureInfo.InvariantCulture);
			default:
				return _string ?? string.Empty;
			}
		}

		internal static bool AreEqual(Variant a, Variant b)
		{
			if (a.type == VariantType.String || b.type == VariantType.String)
			{
				// A string on either side makes equality textual: 1 == '1' is true, and 1.5f ==
				// '1.5' compares '1.5' with '1.5'.
				return a.ToString() == b.ToString();
			}
			if (a.type == VariantType.Bool && b.type == VariantType.Bool)
			{
				return a._long == b._long;
			}
			// Mixed numbers widen first, so true == 1 is true because both become Int, and 2 ==
			// 2.0 compares the two as floats.
			VariantType t = BinaryNumericPromotion(ref a, ref b);
			return (t == VariantType.Float || t == VariantType.Double) ? a._double == b._double : a._long == b._long;
		}
	}

	/// <summary>
	/// args arrives in source order, with the first argument at index 0. The values are already
	/// converted unless the function has a usage hint.
	/// </summary>
	public delegate Variant ExpressionFunction(ProtoExpressionEvalContext evalContext, List<Variant> args);

	/// <summary>
	/// A registered function: what it returns and which arguments it takes. Declared arguments are
	/// converted to their declared types before the call; a function with a usage hint takes any
	/// number of arguments and checks them itself.
	/// </summary>
	public class FunctionInfo
	{
		public string name;
		public ExpressionFunction function;
		public VariantType returnType = VariantType.Any;
		public List<VariantType> argTypes = new List<VariantType>();
		/// <summary>
		/// Parallel to argTypes, with one entry per Takes call. The names appear only in error
		/// messages.
		/// </summary>
		public List<string> argNames = new List<string>();
		public string usageHint;

		public FunctionInfo Returns(VariantType type) { returnType = type; return this; }
		public FunctionInfo ReturnsBool() { return Returns(VariantType.Bool); }
		public FunctionInfo ReturnsInt() { return Returns(VariantType.Int); }
		public FunctionInfo ReturnsLong() { return Returns(VariantType.Long); }
		public FunctionInfo ReturnsFloat() { return Returns(VariantType.Float); }
		public FunctionInfo ReturnsString() { return Returns(VariantType.String); }

		public FunctionInfo Takes(VariantType type, string argName)
		{
			argTypes.Add(type);
			argNames.Add(argName);
			return this;
		}
		public FunctionInfo TakesBool(string argName) { return Takes(VariantType.Bool, argName); }
		public FunctionInfo TakesInt(string argName) { return Takes(VariantType.Int, argName); }
		public FunctionInfo TakesLong(string argName) { return Takes(VariantType.Long, argName); }
		public FunctionInfo TakesFloat(string argName) { return Takes(VariantType.Float, argName); }
		public FunctionInfo TakesString(string argName) { return Takes(VariantType.String, argName); }

		public FunctionInfo WithUsageHint(string hint)
		{
			usageHint = hint;
			return this;
		}

		internal Variant Invoke(ProtoExpressionEvalContext evalContext, List<Variant> args)
		{
			// Without a hint, the call must match the declared arity exactly. A hint skips both
			// the count check and every conversion below.
			if (usageHint == null)
			{
				if (args.Count != argTypes.Count)
				{
					throw new ArgumentException(string.Format("{0} takes {1} arguments, got {2}", name, argTypes.Count, args.Count));
				}
				for (int i = 0; i < args.Count; i++)
				{
					// AnyNumeric only checks the argument. The ConvertTo below then leaves it as
					// the caller's Int, Long, Float or Double.
					if (argTypes[i] == VariantType.AnyNumeric && !args[i].IsNumeric)
					{
						throw new ArgumentException(string.Format("{0}: argument {1} must be a number", name, argNames[i]));
					}
					// Writes into the args list itself. RPNEvaluate passes a copy taken with
					// GetRange, so the evaluation stack is untouched.
					args[i] = args[i].ConvertTo(argTypes[i]);
				}
			}
			Variant result = function(evalContext, args);
			// A function declared Int that returns 2.7 yields 2. Any and AnyNumeric pass the
			// result through unchanged.
			return returnType == VariantType.AnyNumeric ? result : result.ConvertTo(returnType);
		}
	}

	public enum TokenKind
	{
		Value,
		Operator,
		Call
	}

	/// <summary>
	/// One step of the compiled formula: push a value, apply an operator to the top of the stack, or
	/// call a function on its argCount topmost values.
	/// </summary>
	public class Token
	{
		public TokenKind kind;
		/// <summary>
		/// Set only on Value tokens. name holds the operator symbol or the function name, and
		/// argCount is used only by Call tokens.
		/// </summary>
		public Variant value;
		public string name;
		public int argCount;
	}

	/// <summary>
	/// Shared by every formula. RPNEvaluate looks names up here at run time, so a replaced function
	/// also affects formulas compiled earlier.
	/// </summary>
	private static readonly Dictionary<string, FunctionInfo> _functions = new Dictionary<string, FunctionInfo>();

	/// <summary>
	/// Used by the parameterless RPNEvaluate. This one instance serves all formulas.
	/// </summary>
	private static readonly ProtoExpressionEvalContext _defaultContext = new ProtoExpressionEvalContext();

	/// <summary>
	/// Adds (or replaces) the function that formulas call by name, and returns its description to be
	/// completed with Returns/Takes calls.
	/// </summary>
	public static FunctionInfo RegisterFunction(string name, ExpressionFunction function)
	{
		FunctionInfo info = new FunctionInfo();
		info.name = name;
		info.function = function;
		// The indexer replaces any function already registered under the same name without error.
		_functions[name] = info;
		return info;
	}

	private string _expression;
	private Token[] _rpnStream;

	public ProtoExpression()
	{
	}

	public ProtoExpression(string expression)
	{
		this.expression = expression;
	}

	/// <summary>
	/// The formula's text as the data holds it. Setting it compiles it; an empty text gives an empty
	/// stream.
	/// </summary>
	[ProtoMember(1, IsRequired = false)]
	public string expression
	{
		get { return _expression; }
		set
		{
			_expression = value;
			// A null or empty text gives no tokens, and RPNEvaluate then reports the formula as
			// malformed because the stack ends empty. A text the parser rejects throws
			// FormatException from this setter.
			_rpnStream = string.IsNullOrEmpty(value) ? new Token[0] : new Parser(value).Compile();
		}
	}

	public Token[] rpnStream
	{
		get { return _rpnStream; }
	}

	public Variant RPNEvaluate()
	{
		return RPNEvaluate(_defaultContext);
	}

	public Variant RPNEvaluate(ProtoExpressionEvalContext evalContext)
	{
		// The stack holds operands in source order, and each operator pops its operands from the
		// end.
		List<Variant> stack = new List<Variant>();
		// Example: 1 + 2 * 3 compiles to 1 2 3 * +. The stack runs as [1,2,3], then [1,6] after *,
		// then [7] after +.
		for (int i = 0; i < _rpnStream.Length; i++)
		{
			Token token = _rpnStream[i];
			switch (token.kind)
			{
			case TokenKind.Value:
				stack.Add(token.value);
				break;
			case TokenKind.Operator:
				ApplyOperator(token.name, stack);
				break;
			case TokenKind.Call:
				FunctionInfo info;
				// An unknown name fails only here, not when the formula is compiled.
				if (!_functions.TryGetValue(token.name, out info))
				{
					throw new InvalidOperationException("Unknown function '" + token.name + "' in expression: " + _expression);
				}
				// The parser emitted exactly argCount argument results right before this token, so
				// they are the top argCount entries, with the first argument deepest.
				List<Variant> args = stack.GetRange(stack.Count - token.argCount, token.argCount);
				stack.RemoveRange(stack.Count - token.argCount, token.argCount);
				stack.Add(info.Invoke(evalContext, args));
				break;
			}
		}
		// A compiled formula leaves exactly one value. An empty token stream leaves none and ends
		// up here.
		if (stack.Count != 1)
		{
			throw new InvalidOperationException("Malformed expression: " + _expression);
		}
		return stack[0];
	}

	private static void ApplyOperator(string op, List<Variant> stack)
	{
		// Every operator has at least one operand. The unary operators, ! and neg, use only this
		// one.
		Variant b = stack[stack.Count - 1];
		stack.RemoveAt(stack.Count - 1);
		if (op == "!")
		{
			// ! goes through the bool conversion, so !0 is true and !'abc' throws.
			stack.Add(!(bool)b);
			return;
		}
		if (op == "neg")
		{
			// neg keeps the operand's width. A bool or a string falls to the int case, so -'3'
			// gives Int -3 and -true gives -1.
			switch (b.type)
			{
			case VariantType.Long:
				stack.Add(-(long)b);
				break;
			case VariantType.Float:
				stack.Add(-(float)b);
				break;
			case VariantType.Double:
				stack.Add(-(double)b);
				break;
			default:
				stack.Add(-(int)b);
				break;
			}
			return;
		}
		// The right operand was on top, so it was popped first. For 5 - 2, the stack [5,2] gives a
		// = 5 and b = 2.
		Variant a = stack[stack.Count - 1];
		stack.RemoveAt(stack.Count - 1);
		Variant result;
		switch (op)
		{
		// Both operands were computed before any operator runs, so && and || still run function
		// calls on their right side.
		case "&&":
			result = (bool)a && (bool)b;
			break;
		case "||":
			result = (bool)a || (bool)b;
			break;
		case "==":
			result = Variant.AreEqual(a, b);
			break;
		case "!=":
			result = !Variant.AreEqual(a, b);
			break;
		case "+":
			// Concatenation wins if either side is a string, applied from left to right: 1 + 2 +
			// 'a' gives '3a', but 'a' + 1 + 2 gives 'a12'.
			if (a.type == VariantType.String || b.type == VariantType.String)
			{
				result = a.ToString() + b.ToString();
				break;
			}
			result = Arithmetic(op, a, b);
			break;
		case "-":
		case "*":
		case "/":
		case "%":
			result = Arithmetic(op, a, b);
			break;
		default:
			// The parser only emits <, <=, > and >= to reach this case, so the inner default
			// handles >=.
			VariantType t = Variant.BinaryNumericPromotion(ref a, ref b);
			// After promotion, Float and Double compare as doubles and every other type compares
			// as long.
			int compare = (t == VariantType.Float || t == VariantType.Double) ? ((double)a).CompareTo((double)b) : ((long)a).CompareTo((long)b);
			switch (op)
			{
			case "<":
				result = compare < 0;
				break;
			case "<=":
				result = compare <= 0;
				break;
			case ">":
				result = compare > 0;
				break;
			default:
				result = compare >= 0;
				break;
			}
			break;
		}
		stack.Add(result);
	}

	private static Variant Arithmetic(string op, Variant a, Variant b)
	{
		// Int results are computed in long and narrowed back, so 7 / 2 gives Int 3. In 7 / 2.0 the
		// literal 2.0 is a Float, so the result promotes to Float 3.5.
		VariantType t = Variant.BinaryNumericPromotion(ref a, ref b);
		switch (t)
		{
		case VariantType.Double:
		case VariantType.Float:
		{
			double x = (double)a, y = (double)b, r;
			switch (op)
			{
			case "+": r = x + y; break;
			case "-": r = x - y; break;
			case "*": r = x * y; break;
			case "/": r = x / y; break;
			default: r = x % y; break;
			}
			// The result is narrowed back to float precision so that its type stays Float.
			return t == VariantType.Float ? (Variant)(float)r : (Variant)r;
		}
		default:
		{
			long x = (long)a, y = (long)b, r;
			switch (op)
			{
			case "+": r = x + y; break;
			case "-": r = x - y; break;
			case "*": r = x * y; break;
			// With y equal to 0, this integer division throws DivideByZeroException, while the
			// float path above yields infinity or NaN.
			case "/": r = x / y; break;
			default: r = x % y; break;
			}
			return t == VariantType.Long ? (Variant)r : (Variant)(int)r;
		}
		}
	}

	public override string ToString()
	{
		return _expression ?? string.Empty;
	}

	/// <summary>
	/// Recursive-descent parser that writes the tokens of the grammar above in RPN order.
	/// </summary>
	private class Parser
	{
		private readonly string _text;
		private int _pos;
		/// <summary>
		/// Tokens in RPN order. Each Parse method appends its operands' tokens before its own
		/// operator.
		/// </summary>
		private readonly List<Token> _out = new List<Token>();

		public Parser(string text)
		{
			_text = text;
		}

		public Token[] Compile()
		{
			ParseOr();
			SkipSpaces();
			// ParseOr stops at the first text it cannot use. Anything left over, such as the
			// second < in a() < b() < c(), is reported here.
			if (_pos < _text.Length)
			{
				throw Error("unexpected '" + _text[_pos] + "'");
			}
			return _out.ToArray();
		}

		private FormatException Error(string message)
		{
			return new FormatException("Expression '" + _text + "' at " + _pos + ": " + message);
		}

		private void SkipSpaces()
		{
			while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
			{
				_pos++;
			}
		}

		private bool Accept(string symbol)
		{
			SkipSpaces();
			if (string.CompareOrdinal(_text, _pos, symbol, 0, symbol.Length) != 0)
			{
				return false;
			}
			// Word symbols must end at a word boundary, so 'or' is not taken from 'order(' and
			// 'not' is not taken from 'notify('.
			if (char.IsLetter(symbol[0]))
			{
				int end = _pos + symbol.Length;
				if (end < _text.Length && (char.IsLetterOrDigit(_text[end]) || _text[end] == '_'))
				{
					return false;
				}
			}
			_pos += symbol.Length;
			return true;
		}

		private void Emit(string op)
		{
			_out.Add(new Token { kind = TokenKind.Operator, name = op });
		}

		private void ParseOr()
		{
			ParseAnd();
			// Each extra operand is emitted before its ||, so a || b || c becomes a b || c ||,
			// grouping from the left.
			while (Accept("||") || Accept("or"))
			{
				ParseAnd();
				Emit("||");
			}
		}

		private void ParseAnd()
		{
			ParseNot();
			while (Accept("&&") || Accept("and"))
			{
				ParseNot();
				Emit("&&");
			}
		}

		private void ParseNot()
		{
			SkipSpaces();
			// The lookahead leaves the ! of != for ParseCompare. ! binds looser than comparison,
			// so !a() == b() negates the whole comparison.
			if ((_pos + 1 >= _text.Length || _text[_pos + 1] != '=') && Accept("!") || Accept("not"))
			{
				ParseNot();
				Emit("!");
				return;
			}
			ParseCompare();
		}

		private void ParseCompare()
		{
			ParseSum();
			// The two-character operators come first so that <= is not read as < followed by =.
			// Only one comparison is taken, so comparisons do not chain.
			string[] ops = { "==", "!=", "<=", ">=", "<", ">" };
			foreach (string op in ops)
			{
				if (Accept(op))
				{
					ParseSum();
					Emit(op);
					return;
				}
			}
		}

		private void ParseSum()
		{
			ParseProduct();
			while (true)
			{
				if (Accept("+"))
				{
					ParseProduct();
					Emit("+");
				}
				else if (Accept("-"))
				{
					ParseProduct();
					Emit("-");
				}
				else
				{
					return;
				}
			}
		}

		private void ParseProduct()
		{
			ParseUnary();
			while (true)
			{
				string op = Accept("*") ? "*" : Accept("/") ? "/" : Accept("%") ? "%" : null;
				if (op == null)
				{
					return;
				}
				ParseUnary();
				Emit(op);
			}
		}

		private void ParseUnary()
		{
			// neg applies to the following unary, so -2 * 3 compiles to 2 neg 3 *.
			if (Accept("-"))
			{
				ParseUnary();
				Emit("neg");
				return;
			}
			ParsePrimary();
		}

		private void ParsePrimary()
		{
			SkipSpaces();
			if (_pos >= _text.Length)
			{
				throw Error("unexpected end");
			}
			char c = _text[_pos];
			if (c == '(')
			{
				_pos++;
				ParseOr();
				if (!Accept(")"))
				{
					throw Error("')' expected");
				}
				return;
			}
			if (c == '\'' || c == '"')
			{
				// There is no escape character: the string ends at the next matching quote. A
				// single-quoted string may contain double quotes but never a single one.
				int end = _text.IndexOf(c, _pos + 1);
				if (end < 0)
				{
					throw Error("unterminated string");
				}
				_out.Add(new Token { kind = TokenKind.Value, value = _text.Substring(_pos + 1, end - _pos - 1) });
				_pos = end + 1;
				return;
			}
			if (char.IsDigit(c) || c == '.')
			{
				ParseNumber();
				return;
			}
			if (char.IsLetter(c) || c == '_')
			{
				int start = _pos;
				while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
				{
					_pos++;
				}
				string name = _text.Substring(start, _pos - start);
				// Only the lower-case words are literals, so True is read as a function name.
				if (name == "true" || name == "false")
				{
					_out.Add(new Token { kind = TokenKind.Value, value = name == "true" });
					return;
				}
				// A bare name is an error, because there are no variables; values come only from
				// literals and function calls.
				if (!Accept("("))
				{
					throw Error("'(' expected after " + name);
				}
				int argCount = 0;
				// name() gives a call with argCount 0. Each argument is a full or-expression, so
				// f(a() || b(), 1) has two arguments.
				if (!Accept(")"))
				{
					do
					{
						ParseOr();
						argCount++;
					}
					while (Accept(","));
					if (!Accept(")"))
					{
						throw Error("')' expected");
					}
				}
				_out.Add(new Token { kind = TokenKind.Call, name = name, argCount = argCount });
				return;
			}
			throw Error("unexpected '" + c + "'");
		}

		private void ParseNumber()
		{
			int start = _pos;
			bool isFloat = false;
			// Any run of digits and dots is taken, so '.5' becomes the float 0.5.
			while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
			{
				isFloat |= _text[_pos] == '.';
				_pos++;
			}
			string number = _text.Substring(start, _pos - start);
			Variant value;
			// A suffix decides the type before any dot does: '2f' is Float 2 and '3L' is Long 3.
			if (_pos < _text.Length && (_text[_pos] == 'f' || _text[_pos] == 'F'))
			{
				_pos++;
				value = float.Parse(number, CultureInfo.InvariantCulture);
			}
			else if (_pos < _text.Length && (_text[_pos] == 'L' || _text[_pos] == 'l'))
			{
				_pos++;
				value = long.Parse(number, CultureInfo.InvariantCulture);
			}
			else if (isFloat)
			{
				value = float.Parse(number, CultureInfo.InvariantCulture);
			}
			else
			{
				long l = long.Parse(number, CultureInfo.InvariantCulture);
				// An unsuffixed whole number is Int unless it exceeds int.MaxValue, so 3000000000
				// becomes Long.
				value = (l > int.MaxValue) ? (Variant)l : (Variant)(int)l;
			}
			_out.Add(new Token { kind = TokenKind.Value, value = value });
		}
	}
}
