/*
 * Checks ServiceExpressionEvaluator against a SimulatedTarget filled in the constructor. It covers
 * literals and precedence, registers, symbols and line numbers, memory reads through fields and
 * pointers, and the exception type for each kind of bad input. xUnit builds a new instance, and so
 * a new target and evaluator, for every test case.
 */
using System;

using Intel.DAL.Builders;
using Intel.DAL.Services.ExpressionEvaluator;
using Intel.DAL.Services.TargetTopology;
using Intel.DAL.Stubs;
using Xunit;

public class ServiceExpressionEvaluatorTests
{
    private readonly ServiceExpressionEvaluator _evaluator = new ServiceExpressionEvaluator();

    public ServiceExpressionEvaluatorTests()
    {
        SimulatedTarget target = new SimulatedTarget();
        target.Registers[@"eax"] = 42U;
        target.ExecutionAddress = TargAddr.FromString(@"0x10:0x401000");
        target.Types[@"int"] = new SymbolType(@"int", SymbolTypes.Int);
        target.Types[@"point_t"] = new SymbolType(@"point_t", SymbolTypes.Struct,
            new SymbolType(@"x", SymbolTypes.Int), new SymbolType(@"y", SymbolTypes.Float),
            new SymbolType(@"tag", SymbolTypes.Struct, new SymbolType(@"c", SymbolTypes.Char), new SymbolType(@"u", SymbolTypes.UShort)));
        target.Symbols[@"count"] = new Symbol(@"count", @"int", new SymbolValue(-3), new SymbolAddress(0x10, 0x1000), 5);
        // No address is given for values. Bounds 1 to 3 map values[1] to 10, so values[3] is 30
        // and values[0] is out of bounds.
        target.Symbols[@"values"] = new Symbol(@"values", @"int", new SymbolArrayDimension(1, 3, new object[] { 10, 20, 30 }));
        target.Symbols[@"origin"] = new Symbol(@"origin", @"point_t", (SymbolValue)null, new SymbolAddress(0x10, 0x2000), 7);
        // The value 0x3000 becomes the address text "0x3000", which is the key the point bytes are
        // also stored under below.
        target.Symbols[@"pp"] = new Symbol(@"pp", @"*point_t", new SymbolValue(0x3000U));
        target.Symbols[@"pi"] = new Symbol(@"pi", @"*int", new SymbolValue(0x3000U));
        // mystery_t has no entry in Types, so any field access on mystery fails with an unknown
        // type.
        target.Symbols[@"mystery"] = new Symbol(@"mystery", @"mystery_t", (SymbolValue)null, new SymbolAddress(0x10, 0x5000), 9);
        target.Modules[@"kernel"] = new Symbol(@"kernel", @"module", (SymbolValue)null, new SymbolAddress(0x7, 0x10, 0x400000), 0);
        target.Lines[42] = new SymbolAddress(0x10, 0x401020);
        // x = -2, y = 1.5f, tag.c = -128, tag.u = 0xffff
        byte[] point = { 0xfe, 0xff, 0xff, 0xff, 0x00, 0x00, 0xc0, 0x3f, 0x80, 0xff, 0xff };
        // The bytes are stored twice: under the text of origin's address for "." and under the
        // pointer values' text for "->" and "*".
        target.Memory[@"0x10:0x2000"] = point;
        target.Memory[@"0x3000"] = point;
        _evaluator.SetMemoryReader(target);
        _evaluator.SetRegisterReader(target);
        _evaluator.SetSymbolReader(target);
    }

    private void _Check(String expression, EvaluateResultType type, String shown)
    {
        ExpressionEvaluatorResult result = _evaluator.Evaluate(new LNodeThread(), expression);
        // Only the result kind and the first word of ToString, the decimal value or the address
        // text, are compared.
        Assert.Equal((type, shown), (result.ResultType, result.ToString().Split(' ')[0]));
    }

    /// <summary>
    /// An all-unsigned expression gives Number. The bit-operator line groups as ((~0 &gt;&gt; 62) ^
    /// 1) | (4 ^ (3 &amp; (5 &lt;&lt; 1))) = 2 | 6 = 6, and -7 % 3 truncates to -1 before the
    /// product -2.
    /// </summary>
    [Theory]
    [InlineData(@"1 + 2*3", EvaluateResultType.Number, @"7")]
    [InlineData(@"(1 + 2) * 3", EvaluateResultType.Number, @"9")]
    [InlineData(@"0x2a - 0b101010 - 1", EvaluateResultType.Number, @"18446744073709551615")]
    [InlineData(@"~0 >> 62 ^ 1 | 4 ^ 3 & 5 << 1", EvaluateResultType.Number, @"6")]
    [InlineData(@"-7 % 3 * 2", EvaluateResultType.SignedIntegralNumber, @"-2")]
    [InlineData(@"7 / 2.0", EvaluateResultType.Float, @"3.5")]
    public void EvaluatesLiteralsAndOperators(String expression, EvaluateResultType type, String shown)
    {
        _Check(expression, type, shown);
    }

    [Theory]
    [InlineData(@"$eax", EvaluateResultType.Number, @"42")]
    [InlineData(@"$", EvaluateResultType.Address, @"0x10:0x401000")]
    public void ReadsRegisters(String expression, EvaluateResultType type, String shown)
    {
        _Check(expression, type, shown);
    }

    [Theory]
    [InlineData(@"count", EvaluateResultType.SignedIntegralNumber, @"-3")]
    [InlineData(@"values[3]", EvaluateResultType.SignedIntegralNumber, @"30")]
    [InlineData(@"kernel", EvaluateResultType.Address, @"0x7:0x10:0x400000")]
    [InlineData(@"&count", EvaluateResultType.Address, @"0x10:0x1000")]
    [InlineData(@"#42", EvaluateResultType.Address, @"0x10:0x401020")]
    public void ReadsSymbols(String expression, EvaluateResultType type, String shown)
    {
        _Check(expression, type, shown);
    }

    /// <summary>
    /// origin.x decodes the bytes fe ff ff ff as -2, and *pi reads the same int through the
    /// pointer. tag.c and tag.u decode 0x80 and ff ff as a char and a ushort.
    /// </summary>
    [Theory]
    [InlineData(@"origin.x", EvaluateResultType.SignedIntegralNumber, @"-2")]
    [InlineData(@"pp->y", EvaluateResultType.Float, @"1.5")]
    [InlineData(@"*pi", EvaluateResultType.SignedIntegralNumber, @"-2")]
    [InlineData(@"origin.tag.c", EvaluateResultType.SignedIntegralNumber, @"-128")]
    [InlineData(@"pp->tag.u", EvaluateResultType.Number, @"65535")]
    public void ReadsMemory(String expression, EvaluateResultType type, String shown)
    {
        _Check(expression, type, shown);
    }

    /// <summary>
    /// Assert.Throws wants the exact type. "1 / 0" gives the wrapping
    /// ExpressionEvaluatorBaseException, "count[1]" and "count-&gt;x" fail because count is neither
    /// an array nor a pointer, and "$ + 1" puts an Address into arithmetic.
    /// </summary>
    [Theory]
    [InlineData(@" ", typeof(EvaluatorSyntaxErrorException))]
    [InlineData(@"(1 + 2", typeof(EvaluatorSyntaxErrorException))]
    [InlineData(@"1 +", typeof(EvaluatorSyntaxErrorException))]
    [InlineData(@"1 2", typeof(EvaluatorSyntaxErrorException))]
    [InlineData(@"nothing", typeof(EvaluatorBadSymbolException))]
    [InlineData(@"$ebx", typeof(EvaluatorBadSymbolException))]
    [InlineData(@"count[1]", typeof(EvaluatorBadSymbolException))]
    [InlineData(@"count->x", typeof(EvaluatorBadSymbolException))]
    [InlineData(@"origin.z", typeof(EvaluatorBadSymbolException))]
    [InlineData(@"values[0]", typeof(EvaluatorOutOfBoundsException))]
    [InlineData(@"mystery.a", typeof(EvaluatorUnknownTypeException))]
    [InlineData(@"$ + 1", typeof(EvaluatorConversionErrorException))]
    [InlineData(@"1.5 % 2", typeof(EvaluatorConversionErrorException))]
    [InlineData(@"origin.tag", typeof(EvaluatorConversionErrorException))]
    [InlineData(@"1 / 0", typeof(ExpressionEvaluatorBaseException))]
    public void RejectsBadExpressions(String expression, Type exception)
    {
        Assert.Throws(exception, () => _evaluator.Evaluate(new LNodeThread(), expression));
    }

    /// <summary>
    /// A fresh evaluator has no readers, and "count" needs the symbol reader first.
    /// </summary>
    [Fact]
    public void RejectsAnOperandWhoseReaderIsNotSet()
    {
        Assert.Throws<EvaluatorNotInitializedException>(() => new ServiceExpressionEvaluator().Evaluate(new LNodeThread(), @"count"));
    }
}
