/*
 * Turns a C-like expression text into an ExpressionEvaluatorResult by recursive descent. Evaluate
 * stores the text and a cursor in fields. _ParseBinary climbs _binaryOperators one precedence
 * level per call, and _ParseUnary, _ParsePrimary and _ParseSymbol read prefixes, operands and the
 * suffix after a name. Registers, memory and symbols come from the three readers set beforehand,
 * and each is checked only when an operand needs it. _Apply combines two results as Float, signed
 * or unsigned arithmetic. The cursor is instance state, so one instance parses one expression at a
 * time.
 */
using System;
using System.Globalization;
using System.Numerics;

using Intel.DAL.Builders;
using Intel.DAL.Services.TargetTopology;

namespace Intel.DAL.Services.ExpressionEvaluator
{
    /// <summary>
    /// Evaluates an expression of numbers, registers, symbols and C operators by recursive descent,
    /// reading registers, memory and symbols through the readers that the caller hands in.
    /// </summary>
    public class ServiceExpressionEvaluator : IServiceExpressionEvaluator
    {
        // The binary operators, lowest precedence first
        private static readonly String[][] _binaryOperators =
        {
            new[] { @"|" }, new[] { @"^" }, new[] { @"&" }, new[] { @"<<", @">>" }, new[] { @"+", @"-" }, new[] { @"*", @"/", @"%" }
        };

        private IMemoryReader _memoryReader;
        private IRegisterReader _registerReader;
        private ISymbolReader _symbolReader;

        /// <summary>
        /// Parse state for the current Evaluate call; _pos is the index of the next unread
        /// character, and the helpers only ever move it forward.
        /// </summary>
        private LNodeThread _thread;
        private String _text;
        private int _pos;

        public void SetMemoryReader(IMemoryReader reader)
        {
            _memoryReader = reader;
        }

        public void SetRegisterReader(IRegisterReader reader)
        {
            _registerReader = reader;
        }

        public void SetSymbolReader(ISymbolReader reader)
        {
            _symbolReader = reader;
        }

        public ExpressionEvaluatorResult Evaluate(LNodeThread thread, String expression)
        {
            // This check sits before the try block, so a blank text throws
            // EvaluatorSyntaxErrorException directly and the parser never runs.
            if (String.IsNullOrWhiteSpace(expression))
            {
                throw new EvaluatorSyntaxErrorException(@"Empty expression");
            }
            _thread = thread;
            _text = expression;
            _pos = 0;
            try
            {
                ExpressionEvaluatorResult result = _ParseBinary(0);
                // Trailing white space is skipped so that "1 + 2 " ends cleanly; any other
                // leftover text, such as the "2" of "1 2", is a syntax error.
                _Peek();
                if (_pos < _text.Length)
                {
                    throw _SyntaxError();
                }
                return result;
            }
            catch (Exception e) when (!(e is ExpressionEvaluatorBaseException))
            {
                // Division by zero, Convert overflow or format errors and reader exceptions end up
                // here. The filter lets evaluator exceptions pass through with their own type.
                throw new ExpressionEvaluatorBaseException(e);
            }
        }

        /// <summary>
        /// Level indexes _binaryOperators. Each level reads operands one level higher and then
        /// loops, so operators of one level associate to the left. For "1 + 2*3", the "+" level
        /// reads 1, and its right operand comes from the "*" level as 2*3 = 6, giving 7.
        /// </summary>
        private ExpressionEvaluatorResult _ParseBinary(int level)
        {
            if (level == _binaryOperators.Length)
            {
                return _ParseUnary();
            }
            ExpressionEvaluatorResult left = _ParseBinary(level + 1);
            String op;
            // Array.Find tries each token of this level in order through _Take, which consumes the
            // first match; null ends the loop.
            while ((op = Array.Find(_binaryOperators[level], _Take)) != null)
            {
                left = _Apply(op, left, _ParseBinary(level + 1));
            }
            return left;
        }

        private ExpressionEvaluatorResult _ParseUnary()
        {
            // Negation is computed as 0 - x with a signed zero, so an integer operand takes the
            // signed path: "-7" is Int64 -7, not a wrapped UInt64.
            if (_Take(@"-"))
            {
                return _Apply(@"-", new ExpressionEvaluatorResult(0L), _ParseUnary());
            }
            // Complement is XOR with all ones, so the unsigned literal 0 gives UInt64.MaxValue. On
            // a Float it fails, because _Arithmetic has no "^".
            if (_Take(@"~"))
            {
                return _Apply(@"^", _ParseUnary(), new ExpressionEvaluatorResult(UInt64.MaxValue));
            }
            if (_Take(@"*"))
            {
                // Dereference takes only a bare name, not an expression. The pointee type is the
                // symbol's type text without its leading '*'. For "*pi" with value 0x3000, the int
                // at address 0x3000 is read.
                Symbol pointer = _LookupSymbol(_ReadWord());
                return _ReadMemory(_PointerTarget(pointer), _LookupType(pointer.type.Substring(1)), false);
            }
            if (_Take(@"&"))
            {
                // "&name" gives the symbol's address, whatever its value.
                return _FromAddress(_LookupSymbol(_ReadWord()).address);
            }
            return _ParsePrimary();
        }

        private ExpressionEvaluatorResult _ParsePrimary()
        {
            if (_Take(@"("))
            {
                // Parentheses restart at the lowest level, so any whole expression fits inside.
                ExpressionEvaluatorResult value = _ParseBinary(0);
                _Expect(@")");
                return value;
            }
            if (_Take(@"#"))
            {
                // "#n" takes a literal line number and gives the address the symbol reader maps it
                // to, e.g. "#42" gives 0x10:0x401020 in the tests.
                return _FromAddress(_Need(_symbolReader).LookupLineNumber(_thread, _ParseNumber().UnsignedIntegralResult));
            }
            if (_Take(@"$"))
            {
                // A "$" not followed by a letter or '_' stands for the execution address. That is
                // an Address, so it cannot take part in arithmetic.
                if (_pos == _text.Length || !(char.IsLetter(_text[_pos]) || _text[_pos] == '_'))
                {
                    return new ExpressionEvaluatorResult(_Need(_registerReader).GetExecutionAddress(_thread));
                }
                String register = _ReadWord();
                // The register's object goes through _FromObject, so its CLR type picks the result
                // kind; a null, as for an unknown register, becomes EvaluatorBadSymbolException.
                return _FromObject(_Need(_registerReader).ReadRegister(_thread, register)
                    ?? throw new EvaluatorBadSymbolException(@"Unknown register: " + register));
            }
            if (char.IsDigit(_Peek()))
            {
                return _ParseNumber();
            }
            // Anything else must be a name. At the end of the text, as in "1 +", _ReadWord finds
            // no characters and throws a syntax error.
            return _ParseSymbol(_LookupSymbol(_ReadWord()));
        }

        /// <summary>
        /// Only one suffix is handled after a name, and only "." chains continue inside
        /// _ReadMemory. So "values[1].x" leaves ".x" unread, which ends as a syntax error.
        /// </summary>
        private ExpressionEvaluatorResult _ParseSymbol(Symbol symbol)
        {
            if (_Take(@"["))
            {
                SymbolArrayDimension array = symbol.value as SymbolArrayDimension
                    ?? throw new EvaluatorBadSymbolException(symbol.name + @" is not an array");
                // The index may be any expression. Bounds are inclusive and data starts at the
                // lower bound: with bounds 1 to 3, values[3] reads data[2], and values[0] is out
                // of bounds.
                Int64 index = _ParseBinary(0).SignedIntegralResult;
                _Expect(@"]");
                if (index < array.arrayLowerBound || index > array.arrayUpperBound)
                {
                    throw new EvaluatorOutOfBoundsException(String.Format(@"{0}[{1}]", symbol.name, index));
                }
                return _FromObject(array.data[index - array.arrayLowerBound]);
            }
            if (_Take(@"->"))
            {
                // "->" needs a pointer symbol and reads the pointee type's fields at the address
                // held in the pointer's value.
                return _ReadMemory(_PointerTarget(symbol), _LookupType(symbol.type.Substring(1)), true);
            }
            if (_Take(@"."))
            {
                // "." reads the fields at the symbol's own address, which _FromAddress turns into
                // a TargAddr.
                return _ReadMemory(_FromAddress(symbol.address).AddressResult, _LookupType(symbol.type), true);
            }
            // A bare name gives its stored value when it has one, else its address. So "count"
            // gives -3, while "origin", a module or an array name gives an address.
            SymbolValue value = symbol.value as SymbolValue;
            return value != null && value.value != null ? _FromObject(value.value) : _FromAddress(symbol.address);
        }

        private ExpressionEvaluatorResult _ParseNumber()
        {
            // Only a digit starts a number. Digits and the letters after them are read as one
            // word, so "0x2a" and "0b101" arrive whole.
            if (!char.IsDigit(_Peek()))
            {
                throw _SyntaxError();
            }
            String digits = _ReadWord();
            // A '.' straight after the word makes a Double from both words, e.g. "2.0".
            // AllowDecimalPoint permits no sign or exponent.
            if (_pos < _text.Length && _text[_pos] == '.')
            {
                _pos++;
                return new ExpressionEvaluatorResult(Double.Parse(digits + @"." + _ReadWord(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture));
            }
            // The prefix counts only when digits follow it, so "0x" alone is parsed in base 10 and
            // Convert throws. Integer literals are UInt64, so "0x2a - 0b101010 - 1" wraps to
            // 18446744073709551615.
            String prefix = digits.Length > 2 ? digits.Substring(0, 2).ToLower() : @"";
            int radix = prefix == @"0x" ? 16 : prefix == @"0b" ? 2 : 10;
            return new ExpressionEvaluatorResult(Convert.ToUInt64(radix == 10 ? digits : digits.Substring(2), radix));
        }

        // Reads the value of the given type at address; with fields, first follows the ".name" chain that comes next
        private ExpressionEvaluatorResult _ReadMemory(TargAddr address, SymbolType type, Boolean fields)
        {
            // offset sums the field offsets down a chain like "tag.u". The address itself stays as
            // it is, and the reader gets the offset separately.
            int offset = 0;
            while (fields)
            {
                String name = _ReadWord();
                SymbolType field = type.GetField(name) ?? throw new EvaluatorBadSymbolException(@"Unknown field: " + name);
                offset += type.GetFieldOffset(name);
                type = field;
                fields = _Take(@".");
            }
            // The last field's type decides how many bytes are read and how they are decoded.
            UInt64 bits = _Need(_memoryReader).ReadMemory(_thread, address, offset, type.Size());
            // This shift puts the value's top bit at bit 63, and shifting back as Int64 copies the
            // sign. For a 4-byte int, extend is 32 and bits 0xfffffffe give -2; a 1-byte char 0x80
            // gives -128.
            int extend = 64 - 8 * type.Size();
            switch (type.type)
            {
                case SymbolTypes.Float:
                    // Only the low 32 bits matter for a float: bytes 00 00 c0 3f read as
                    // 0x3fc00000 give 1.5.
                    return new ExpressionEvaluatorResult(BitConverter.UInt32BitsToSingle((UInt32)bits));
                case SymbolTypes.Double:
                    return new ExpressionEvaluatorResult(BitConverter.UInt64BitsToDouble(bits));
                case SymbolTypes.Char:
                case SymbolTypes.Short:
                case SymbolTypes.Int:
                case SymbolTypes.Long:
                    return new ExpressionEvaluatorResult((Int64)(bits << extend) >> extend);
                // Unsigned kinds, bool and pointer keep their bits as an unsigned Number; a ushort
                // 0xffff gives 65535.
                case SymbolTypes.UChar:
                case SymbolTypes.UShort:
                case SymbolTypes.UInt:
                case SymbolTypes.ULong:
                case SymbolTypes.Bool:
                case SymbolTypes.Pointer:
                    return new ExpressionEvaluatorResult(bits);
            }
            // Any other kind, such as the struct reached by "origin.tag", is not a scalar value.
            throw new EvaluatorConversionErrorException(type.name + @" is not a value");
        }

        private TargAddr _PointerTarget(Symbol pointer)
        {
            // IsPointer must hold. The pointer's numeric value then becomes an address, e.g.
            // 0x3000U becomes "0x3000". A pointer without a SymbolValue hands null to _FromObject,
            // which throws.
            if (!pointer.IsPointer)
            {
                throw new EvaluatorBadSymbolException(pointer.name + @" is not a pointer");
            }
            return _FromObject((pointer.value as SymbolValue)?.value).AddressResult;
        }

        // A value from a reader or a symbol
        private static ExpressionEvaluatorResult _FromObject(object value)
        {
            // The object's CLR type picks the kind: float and double become Float, and signed
            // integers become signed. Unsigned integers, bool and char become an unsigned Number.
            // Null or any other type throws.
            switch (value)
            {
                case TargAddr addr:
                    return new ExpressionEvaluatorResult(addr);
                case float or double:
                    return new ExpressionEvaluatorResult(Convert.ToDouble(value));
                case sbyte or short or int or long:
                    return new ExpressionEvaluatorResult(Convert.ToInt64(value));
                case byte or ushort or uint or ulong or bool or char:
                    return new ExpressionEvaluatorResult(Convert.ToUInt64(value));
            }
            throw new EvaluatorConversionErrorException(@"Not a value: " + (value ?? @"null"));
        }

        // A symbol's address
        private static ExpressionEvaluatorResult _FromAddress(SymbolAddress address)
        {
            if (!address.IsValid())
            {
                throw new EvaluatorBadSymbolException(@"No address");
            }
            // The address is rebuilt as text and parsed by TargAddr.FromString. A three-field
            // address gets its LDT selector in front, so (0x7, 0x10, 0x400000) becomes
            // "0x7:0x10:0x400000".
            String text = String.Format(@"0x{0:x}:0x{1:x}", address.segment, address.offset);
            if (address.is3FieldVirtual)
            {
                text = String.Format(@"0x{0:x}:", address.ldtSelector) + text;
            }
            return new ExpressionEvaluatorResult(TargAddr.FromString(text));
        }

        private Symbol _LookupSymbol(String name)
        {
            ISymbolReader reader = _Need(_symbolReader);
            // Symbols are searched before modules, so a symbol hides a module of the same name.
            return reader.LookupSymbol(_thread, name) ?? reader.LookupModule(_thread, name)
                ?? throw new EvaluatorBadSymbolException(@"Unknown symbol: " + name);
        }

        private SymbolType _LookupType(String name)
        {
            // A missing type throws EvaluatorUnknownTypeException before any field is read, as for
            // mystery_t in "mystery.a".
            return _Need(_symbolReader).LookupType(name) ?? throw new EvaluatorUnknownTypeException(@"Unknown type: " + name);
        }

        // Skips white space; gives the next character, or '\0' at the end
        private char _Peek()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
            {
                _pos++;
            }
            return _pos < _text.Length ? _text[_pos] : '\0';
        }

        private Boolean _Take(String token)
        {
            // A token also matches the start of a longer one: "-" would match "->". _ParseSymbol
            // therefore takes "->" before the binary loop looks for "-".
            _Peek();
            if (!_text.AsSpan(_pos).StartsWith(token))
            {
                return false;
            }
            _pos += token.Length;
            return true;
        }

        private void _Expect(String token)
        {
            if (!_Take(token))
            {
                throw _SyntaxError();
            }
        }

        // A name or the digits of a number
        private String _ReadWord()
        {
            _Peek();
            int start = _pos;
            while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
            {
                _pos++;
            }
            // An empty word is a syntax error, e.g. the name expected after "*" in "*(p)".
            if (_pos == start)
            {
                throw _SyntaxError();
            }
            return _text.Substring(start, _pos - start);
        }

        private EvaluatorSyntaxErrorException _SyntaxError()
        {
            return new EvaluatorSyntaxErrorException(String.Format(@"Syntax error at position {0} of ""{1}""", _pos, _text));
        }

        private static T _Need<T>(T reader) where T : class
        {
            // When a needed reader was never set, the message names its interface type, e.g.
            // "ISymbolReader not set".
            return reader ?? throw new EvaluatorNotInitializedException(typeof(T).Name + @" not set");
        }

        private static ExpressionEvaluatorResult _Apply(String op, ExpressionEvaluatorResult left, ExpressionEvaluatorResult right)
        {
            // Addresses take no operator at all. This includes unary minus and ~, which also come
            // through here.
            if (left.ResultType == EvaluateResultType.Address || right.ResultType == EvaluateResultType.Address)
            {
                throw new EvaluatorConversionErrorException(@"Operator " + op + @" on an Address");
            }
            // Float wins over signed, and signed wins over unsigned: 7 / 2.0 gives Float 3.5, and
            // -7 % 3 gives signed -1.
            if (left.ResultType == EvaluateResultType.Float || right.ResultType == EvaluateResultType.Float)
            {
                return new ExpressionEvaluatorResult(_Arithmetic(op, left.FloatingResult, right.FloatingResult));
            }
            if (left.ResultType == EvaluateResultType.SignedIntegralNumber || right.ResultType == EvaluateResultType.SignedIntegralNumber)
            {
                return new ExpressionEvaluatorResult(_Integral(op, left.SignedIntegralResult, right.SignedIntegralResult));
            }
            return new ExpressionEvaluatorResult(_Integral(op, left.UnsignedIntegralResult, right.UnsignedIntegralResult));
        }

        // The operators of integers only, in Int64 or UInt64, wrapping as C does
        private static T _Integral<T>(String op, T a, T b) where T : IBinaryInteger<T>
        {
            switch (op)
            {
                case @"%": return a % b;
                case @"<<": return a << int.CreateTruncating(b);
                case @">>": return a >> int.CreateTruncating(b);
                case @"&": return a & b;
                case @"^": return a ^ b;
                case @"|": return a | b;
            }
            // +, -, * and / fall through to _Arithmetic. Integer division by zero throws
            // DivideByZeroException, which Evaluate wraps.
            return _Arithmetic(op, a, b);
        }

        private static T _Arithmetic<T>(String op, T a, T b) where T : INumber<T>
        {
            switch (op)
            {
                case @"+": return a + b;
                case @"-": return a - b;
                case @"*": return a * b;
                // Double division by zero gives infinity or NaN instead of throwing.
                case @"/": return a / b;
            }
            // Operators other than these four reach here only for Float operands, as in "1.5 % 2".
            throw new EvaluatorConversionErrorException(@"Operator " + op + @" on a Float");
        }
    }
}
