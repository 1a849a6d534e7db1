// The library's example: evaluates each command-line argument against a small sample target,
// held by the SimulatedTarget stand-in, and prints the result or the error.
using System;

using Intel.DAL.Builders;
using Intel.DAL.Services.ExpressionEvaluator;
using Intel.DAL.Services.TargetTopology;
using Intel.DAL.Stubs;

SimulatedTarget target = new SimulatedTarget();
// The uint value makes "$eax" an unsigned Number, 42; a bare "$" gives ExecutionAddress instead.
target.Registers[@"eax"] = 0x2aU;
target.Registers[@"esp"] = 0x7ff0U;
target.ExecutionAddress = TargAddr.FromString(@"0x10:0x401008");
target.Types[@"int"] = new SymbolType(@"int", SymbolTypes.Int);
target.Types[@"point_t"] = new SymbolType(@"point_t", SymbolTypes.Struct, new SymbolType(@"x", SymbolTypes.Int), new SymbolType(@"y", SymbolTypes.Float));
target.Symbols[@"count"] = new Symbol(@"count", @"int", new SymbolValue(-3), new SymbolAddress(0x10, 0x1000), 8);
target.Symbols[@"ratio"] = new Symbol(@"ratio", @"double", new SymbolValue(0.25), new SymbolAddress(0x10, 0x1008), 9);
// Bounds 0 and 3 are inclusive and data is indexed from the lower bound, so values[0] through
// values[3] give 10 to 40.
target.Symbols[@"values"] = new Symbol(@"values", @"int", new SymbolArrayDimension(0, 3, new object[] { 10, 20, 30, 40 }), new SymbolAddress(0x10, 0x1010), 10);
// With no value, "origin" alone gives its address. "origin.x" reads memory under the address text
// "0x10:0x2000" that the evaluator builds from this SymbolAddress.
target.Symbols[@"origin"] = new Symbol(@"origin", @"point_t", (SymbolValue)null, new SymbolAddress(0x10, 0x2000), 11);
// The evaluator strips the leading '*' to get point_t as the pointee type. The value 0x2000
// becomes the address text "0x2000", hence the second copy of the bytes below.
target.Symbols[@"pOrigin"] = new Symbol(@"pOrigin", @"*point_t", new SymbolValue(0x2000U), new SymbolAddress(0x10, 0x1020), 12);
target.Symbols[@"pCount"] = new Symbol(@"pCount", @"*int", new SymbolValue(0x1000U), new SymbolAddress(0x10, 0x1024), 13);
target.Symbols[@"main"] = new Symbol(@"main", @"function", (SymbolValue)null, new SymbolAddress(0x10, 0x401000), 20);
target.Modules[@"app"] = new Symbol(@"app", @"module", (SymbolValue)null, new SymbolAddress(0x10, 0x400000), 0);
target.Lines[20] = new SymbolAddress(0x10, 0x401000);
target.Lines[21] = new SymbolAddress(0x10, 0x401008);
// origin = { x = -7, y = 2.5f }, at 0x10:0x2000 and at the linear 0x2000 that pOrigin holds; count = -3 at 0x1000
byte[] origin = { 0xf9, 0xff, 0xff, 0xff, 0x00, 0x00, 0x20, 0x40 };
target.Memory[@"0x10:0x2000"] = origin;
target.Memory[@"0x2000"] = origin;
// These bytes are -3 in little-endian order, so "*pCount" reads the same number that "count" gives
// from its symbol value.
target.Memory[@"0x1000"] = new byte[] { 0xfd, 0xff, 0xff, 0xff };

ServiceExpressionEvaluator evaluator = new ServiceExpressionEvaluator();
// Each reader is needed only by operands that use it. If one is left unset, such an operand throws
// EvaluatorNotInitializedException.
evaluator.SetMemoryReader(target);
evaluator.SetRegisterReader(target);
evaluator.SetSymbolReader(target);
foreach (String expression in args)
{
    try
    {
        Console.WriteLine(@"{0} = {1}", expression, evaluator.Evaluate(new LNodeThread(), expression));
    }
    catch (ExpressionEvaluatorBaseException e)
    {
        // Evaluate wraps any other exception, such as division by zero, in
        // ExpressionEvaluatorBaseException, so a bad argument is printed and the loop goes on.
        Console.WriteLine(@"{0}: {1}: {2}", expression, e.GetType().Name, e.Message);
    }
}
