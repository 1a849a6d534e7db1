/*
 * Describes debug symbols for the evaluator. SymbolType is a type tree whose byte size and field
 * offsets are computed from the built-in sizes. SymbolAddress holds a segment and offset, and can
 * also carry a selector. A Symbol pairs a name and type text with either a single value or array
 * data. The type text also tells whether the symbol is a pointer.
 */
using System;
using System.Collections.Generic;


namespace Intel.DAL.Services.ExpressionEvaluator
{
    public enum SymbolTypes
    {
        Unknown,

        Char,
        UChar,
        Bool,
        Short,
        UShort,
        Int,
        UInt,
        Long,
        ULong,
        Float,
        Double,

        Module,
        Function,
        Struct,
        UserType,
        Pointer

    }

    public class SymbolType
    {
        public String name;
        public SymbolTypes type;
        /// <summary>
        /// The list is public, so fields added after construction get no offset until
        /// ComputeOffsets is called again.
        /// </summary>
        public List<SymbolType> fields = new List<SymbolType>();

        /// <summary>
        /// Filled only by ComputeOffsets. The constructor without fields leaves it empty.
        /// </summary>
        private Dictionary<String, int> fieldOffsets = new Dictionary<string, int>();

        public SymbolType(String name, SymbolTypes type)
        {
            this.name = name;
            this.type = type;
        }
        public SymbolType(String name, SymbolTypes type, params SymbolType[] fields)
        {
            this.name = name;
            this.type = type;
            this.fields.AddRange(fields);
            ComputeOffsets();
        }
        public SymbolType(String name, SymbolTypes type, List<SymbolType> fields)
        {
            this.name = name;
            this.type = type;
            this.fields.AddRange(fields);
            ComputeOffsets();
        }
        /// <summary>
        /// The new list holds the same field objects as the original, not copies of them.
        /// </summary>
        public SymbolType(ref SymbolType orig)
        {
            this.name = orig.name;
            this.type = orig.type;
            this.fields.AddRange(orig.fields);
            ComputeOffsets();
        }
        /// <summary>
        /// Lays the fields end to end with no padding, each starting where the one before ends. For
        /// a struct of Char then Int, the offsets are 0 and 1. If a name occurs twice, the later
        /// field's offset overwrites the earlier one.
        /// </summary>
        public void ComputeOffsets()
        {
            int offset = 0;
            foreach (SymbolType type in this.fields)
            {
                this.fieldOffsets[type.name] = offset;
                offset += type.Size();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name that has no offset entry.
        /// </summary>
        public int GetFieldOffset(String pName)
        {
            return this.fieldOffsets[pName];
        }

        /// <summary>
        /// Returns the first field with an exactly matching name, using an ordinal, case-sensitive
        /// compare, or null if there is none.
        /// </summary>
        public SymbolType GetField(String pName)
        {
            SymbolType fieldType = null;
            foreach (SymbolType type in this.fields)
            {
                if (String.Compare(type.name, pName) == 0)
                {
                    fieldType = type;
                    break;
                }
            }
            return fieldType;
        }


        /// <summary>
        /// Struct and user types add up their fields recursively, so the Char-and-Int struct is 5
        /// bytes. Other kinds use the built-in size table.
        /// </summary>
        public int Size()
        {
            int size = 0;
            if (this.type == SymbolTypes.UserType || this.type == SymbolTypes.Struct)
            {
                foreach (SymbolType type in this.fields)
                {
                    size += type.Size();
                }
            }
            else
            {
                size = SymbolType.Size(this.type);
            }
            return size;
        }

        /// <summary>
        /// Module, Function, Struct, UserType and Unknown fall to the default and give 0. Pointers
        /// count as 4 bytes.
        /// </summary>
        public static int Size(SymbolTypes pType)
        {
            int size = 0;
            switch (pType)
            {
                case SymbolTypes.Char:
                case SymbolTypes.UChar:
                {
                    size = 1;
                    break;
                }
                case SymbolTypes.Short:
                case SymbolTypes.UShort:
                {
                    size = 2;
                    break;
                }
                case SymbolTypes.Int:
                case SymbolTypes.UInt:
                {
                    size = 4;
                    break;
                }
                case SymbolTypes.Long:
                case SymbolTypes.ULong:
                {
                    size = 8;
                    break;
                }
                case SymbolTypes.Bool:
                {
                    size = 1;
                    break;
                }
                case SymbolTypes.Float:
                {
                    size = 4;
                    break;
                }
                case SymbolTypes.Double:
                {
                     size = 8;
                    break;
                }
                case SymbolTypes.Pointer:
                {
                    size = 4;
                    break;
                }
                 default:
                {
                    size = 0;
                    break;
                }
            }
            return size;
        }
        
    };

    public struct SymbolAddress
    {
        public UInt16 ldtSelector;
        public UInt16 segment;
        public UInt64 offset;
        /// <summary>
        /// True only when the selector constructor was used.
        /// </summary>
        public bool is3FieldVirtual;

        public SymbolAddress(UInt16 segment, UInt64 offset)
        {
            this.segment = segment;
            this.offset = offset;
            this.ldtSelector = 0;
            this.is3FieldVirtual = false;
        }

        public SymbolAddress(UInt16 ldtSelector, UInt16 segment, UInt64 offset)
        {
            this.segment = segment;
            this.offset = offset;
            this.ldtSelector = ldtSelector;
            this.is3FieldVirtual = true;
        }

        /// <summary>
        /// A segment of 0 means no address. This includes default(SymbolAddress), which the Symbol
        /// constructors use when no address is given.
        /// </summary>
        public bool IsValid()
        {
            return (this.segment != 0);
        }
    } 

    /// <summary>
    /// Holds either one value or an array of data. The constructor used sets the other one to null.
    /// </summary>
    public class SymbolValue
    {
        public object value;
        public object[] data;

        public SymbolValue(object value)
        {
            this.value = value;
            this.data = null;
        }
        public SymbolValue(object[] data)
        {
            this.value = null;
            this.data = data;
        }
    };

    public class SymbolArrayDimension
    {
        public object[] data;
        public long arrayLowerBound;
        public long arrayUpperBound;

        /// <summary>
        /// The int bounds are widened into long fields.
        /// </summary>
        public SymbolArrayDimension(int lowerBound, int upperBound, object[] data)
        {
            this.arrayLowerBound = lowerBound;
            this.arrayUpperBound = upperBound;
            this.data = data;
        }
    } 

    public class Symbol
    {
        private Boolean _isPointer;
        public String name;
        public String type;
        /// <summary>
        /// Holds either a SymbolValue or a SymbolArrayDimension. IsArray tells the two apart by
        /// their runtime type.
        /// </summary>
        public object value;
        public SymbolAddress address;
        public Int64 lineNumber;

        public Symbol(String name, String type, SymbolValue value)
        {
            this.name = name;
            this.value = value;
            this.address = default(SymbolAddress);
            // -1 marks a symbol created without a line number.
            this.lineNumber = -1;

            _ProcessType(type);
             
        }

        public Symbol(String name, String type, SymbolArrayDimension arrayDimension)
        {
            this.name = name;
            this.value = arrayDimension;
            this.address = default(SymbolAddress);
            this.lineNumber = -1;

            _ProcessType(type);
        }

        public Symbol(String name, String type, SymbolValue value, SymbolAddress address, Int64 lineNumber)
        {
            this.name = name;
            this.value = value;
            this.address = address;
            this.lineNumber = lineNumber;

            _ProcessType(type);

        }

        public Symbol(String name, String type, SymbolArrayDimension arrayDimension, SymbolAddress address, Int64 lineNumber)
        {
            this.name = name;
            this.value = arrayDimension;
            this.address = address;
            this.lineNumber = lineNumber;

            _ProcessType(type);

        }

        public Boolean IsArray
        {
            get { return (this.value is SymbolArrayDimension); }
        }

        public Boolean IsPointer
        {
            get { return _isPointer; }
        }

        /// <summary>
        /// A leading '*' marks the symbol as a pointer, but the type text is kept as given, so
        /// "*int" stays "*int". Null or empty text leaves the symbol as a non-pointer.
        /// </summary>
        private void _ProcessType(String pType)
        {
            if (!String.IsNullOrEmpty(pType) && pType[0] == '*')
            {
                _isPointer = true;
            }

            type = pType;

        }
    };
}
