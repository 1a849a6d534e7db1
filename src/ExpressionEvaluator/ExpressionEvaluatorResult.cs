/*
 * Holds one evaluated value: a target address, an unsigned number, a signed number or a floating
 * value. Each constructor fixes the kind, and the kind decides which conversions work. The result
 * properties convert between kinds where they can and throw
 * EvaluatorSpecifiedConversionNotSupportedException where they cannot. ToString picks a formatter
 * by kind; the numeric formatters show the value in decimal, hex and binary.
 */
using System;
using System.Text;

using Intel.DAL.Builders;
using Intel.DAL.Services.ExpressionEvaluator;


namespace Intel.DAL.Services.ExpressionEvaluator
{
    public enum EvaluateResultType
    {
        Unknown,
        Number,
        SignedIntegralNumber,
        Float,
        Address

    }

    public class ExpressionEvaluatorResult
    {
        /// <summary>
        /// Set only by the constructors, so every other member reads the one field that matches it.
        /// </summary>
        private EvaluateResultType _resultType;
        private TargAddr _addressResult;
        private UInt64 _unsignedIntegralResult;
        private Int64 _signedIntegralResult;
        private double _floatResult;

        /// <summary>
        /// Builds the binary digits from the lowest bit upward, putting each new digit in front.
        /// For 5 it yields "101". The do-while runs once even for 0, so zero gives "0" and not an
        /// empty string.
        /// </summary>
        private string _ToBinary(UInt64 value)
        {
            string result = "";

            do
            {
                result = ((value & 0x01) != 0 ? @"1" : @"0") + result;
                value >>= 1;

            } while (value != 0);

            return result;
        }

        public EvaluateResultType ResultType
        {
            get { return _resultType; }
        }

        /// <summary>
        /// Accepts the same two kinds that AddressResult can convert, so checking this first avoids
        /// the exception there.
        /// </summary>
        public Boolean OkToUseAsAddress
        {
            get
            {
                switch (_resultType)
                {
                    case EvaluateResultType.Number:
                    case EvaluateResultType.Address:
                        return true;

                    default:
                        return false;
                }
            }
        }

        public TargAddr AddressResult
        {
            get 
            {
                switch (_resultType)
                {
                    case EvaluateResultType.Number:
                        // A plain number becomes an address by formatting it as hex and parsing
                        // that text, so 4096 is passed as "0x1000".
                        return TargAddr.FromString(String.Format("0x{0:x}" , _unsignedIntegralResult));

                    case EvaluateResultType.Address:
                        return _addressResult;
                }

                throw new EvaluatorSpecifiedConversionNotSupportedException(_resultType.ToString(), @"TargAddr");
            }
        }

        public UInt64 UnsignedIntegralResult
        {
            get
            {
                switch (_resultType)
                {
                    case EvaluateResultType.Number:
                        return _unsignedIntegralResult;
                        
                    case EvaluateResultType.Float:
                        // The cast truncates toward zero, so 3.9 gives 3. Signed results are not
                        // accepted here.
                        return (UInt64)_floatResult;
                        
                }

                throw new EvaluatorSpecifiedConversionNotSupportedException(_resultType.ToString(), "ulong");
            }
        }

        public Int64 SignedIntegralResult
        {
            get
            {
                switch (_resultType)
                {
                    case EvaluateResultType.Number:
                        // In the default unchecked context, values above Int64.MaxValue wrap to
                        // negative, so 0xFFFFFFFFFFFFFFFF reads as -1.
                        return (Int64)_unsignedIntegralResult;

                    case EvaluateResultType.SignedIntegralNumber:
                        return _signedIntegralResult;

                    case EvaluateResultType.Float:
                        return (Int64)_floatResult;
                }

                throw new EvaluatorSpecifiedConversionNotSupportedException(_resultType.ToString(), "ulong");
             
            }
        }

        public Double FloatingResult
        {
            get
            {
                switch (_resultType)
                {
                    case EvaluateResultType.Number:
                        // Integers above 2^53 may lose low bits when widened to double.
                        return _unsignedIntegralResult;

                    case EvaluateResultType.SignedIntegralNumber:
                        return _signedIntegralResult;

                    case EvaluateResultType.Float:
                        return _floatResult;
                }

                throw new EvaluatorSpecifiedConversionNotSupportedException(_resultType.ToString(), "Double");
            }
        }

        public ExpressionEvaluatorResult(TargAddr addr)
        {
            _resultType = EvaluateResultType.Address;
            _addressResult = addr;
        }

        public ExpressionEvaluatorResult(UInt64 value)
        {
            _resultType = EvaluateResultType.Number;
            _unsignedIntegralResult = value;
        }

        public ExpressionEvaluatorResult(Int64 value)
        {
            _resultType = EvaluateResultType.SignedIntegralNumber;
            _signedIntegralResult = value;
        }

        public ExpressionEvaluatorResult(Double value)
        {
            _resultType = EvaluateResultType.Float;
            _floatResult = value;
        }

        /// <summary>
        /// Lower-cases the address text, then upper-cases every 'l'. It upper-cases every 'p' only
        /// when the text contains no "gpa".
        /// </summary>
        private string _formatAddress()
        {
            string addr = AddressResult.ToString().ToLower();
            addr = addr.Replace('l', 'L');
            if (addr.IndexOf("gpa") < 0)
            {
                addr = addr.Replace('p', 'P');
            }

            return addr;
        }

        private string _formatSignedIntegralNumber()
        {
             Int64 value = SignedIntegralResult;
             // The cast to UInt64 keeps the two's complement bits, so -1 shows as ffffffffffffffff
             // in hex and as 64 ones in binary.
             return String.Format(@"{0}  0x{1:x}  0b{2}", value, value, _ToBinary((UInt64) value));
        }

        private string _formatUnsignedIntegralNumber()
        {
            UInt64 value = UnsignedIntegralResult;
            return String.Format(@"{0}  0x{1:x}  0b{2}", value, value, _ToBinary(value));
        }

        private string _formatFloat()
        {
            string result;
            
            // Convert the 8 bytes into a 64 bit int to use for the binary rep
            byte[] bytes = BitConverter.GetBytes(_floatResult);
            UInt64 bits = BitConverter.ToUInt64(bytes, 0);

            // The "G" format drops the fractional part of whole values, so 2.0 prints as "2". The
            // check below turns that into "2.0" and puts back the two spaces that Trim removed.
            result = String.Format("{0:G}  ", _floatResult);
            if (result.IndexOf(".") < 0)
            {
                result = result.Trim();
                result += ".0  ";
            }

            // Bytes come out in BitConverter order, which is the machine's byte order. On a
            // little-endian machine 1.0 prints as "00 00 00 00 00 00 f0 3f".
            foreach (byte b in bytes)
            {
                result += String.Format("{0:x2} ", b);
            }

            result += String.Format(" 0b{0}", _ToBinary(bits));

            return result;
        }



        public override string ToString()
        {
            // Returned only when _resultType matches none of the cases below.
            string result = "uninitialized";

            switch (_resultType)
            {
                case EvaluateResultType.Number:
                    result = _formatUnsignedIntegralNumber();
                    break;

                case EvaluateResultType.SignedIntegralNumber:
                    result = _formatSignedIntegralNumber();
                    break;

                case EvaluateResultType.Float:
                    result = _formatFloat();
                    break;

                case EvaluateResultType.Address:
                    result = _formatAddress();
                    break;
            }

            return result;
        }
    }
}
