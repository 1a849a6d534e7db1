/*
 * Checks the text each result kind shows: integers as decimal, hex and binary, with a signed value
 * in 64-bit two's complement. A double shows its little-endian bytes and bits, and an address its
 * TargAddr text. Also checks that a number converts to an address and a double does not.
 */
using System;

using Intel.DAL.Builders;
using Intel.DAL.Services.ExpressionEvaluator;
using Xunit;

public class ExpressionEvaluatorResultTests
{
    [Fact]
    public void ShowsAndConvertsEachKind()
    {
        Assert.Equal(@"5  0x5  0b101", new ExpressionEvaluatorResult(5UL).ToString());
        Assert.Equal(@"-2  0xfffffffffffffffe  0b" + new String('1', 63) + @"0", new ExpressionEvaluatorResult(-2L).ToString());
        Assert.Equal(@"1.5  00 00 00 00 00 00 f8 3f  0b11111111111" + new String('0', 51), new ExpressionEvaluatorResult(1.5).ToString());
        // The expected text matches TargAddr's own ToString, which writes each part as lowercase
        // 0x hex and upper-cases the suffix.
        Assert.Equal(@"0x10:0x2000L", new ExpressionEvaluatorResult(TargAddr.FromString(@"10:0X2000l")).ToString());
        Assert.Equal(@"0x1000", new ExpressionEvaluatorResult(0x1000UL).AddressResult.ToString());
        Assert.Throws<EvaluatorSpecifiedConversionNotSupportedException>(() => new ExpressionEvaluatorResult(1.5).AddressResult);
    }
}
