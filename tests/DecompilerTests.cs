using System;
using System.IO;
using System.Linq;
using Xunit;
using static XCD_Compiler.Compiler.IMC;

namespace XCD_Compiler.Tests
{
	public class DecompilerTests
	{
		// Header (code start at 4, code length at 6, constants at 12), the code, then the constants
		private static byte[] Script(float[] Consts, params object[] Code)
		{
			// Convert.ToByte takes enum members, ints and chars alike, so opcodes, operands and
			// string characters can be mixed in one argument list.
			byte[] C = Code.Select(o => Convert.ToByte(o)).ToArray();
			byte[] S = new byte[16 + C.Length + 4 * Consts.Length];
			// Header fields get only their low byte, so code longer than 239 bytes would wrap the
			// length and the constants offset.
			S[4] = 16;
			S[6] = (byte)C.Length;
			S[12] = (byte)(16 + C.Length);
			C.CopyTo(S, 16);
			Buffer.BlockCopy(Consts, 0, S, 16 + C.Length, 4 * Consts.Length);
			return S;
		}
		private static string Run(float[] Consts, params object[] Code) { return Decompiler.Decompile(Script(Consts, Code), 0); }

		[Fact]
		public void DecompilesScriptAndWritesFile()
		{
			string P = AppDomain.CurrentDomain.BaseDirectory + "Decompile5.dcp";
			// Deleting first makes the file check below see only what this call writes under the
			// name built from the number 5.
			File.Delete(P);
			string S = Decompiler.Decompile(Script(new float[] { 2, 3, 1 },
				PushConst, 0, PopVar, 0,
				PushVar, 0, PushUserVar, 1, PushConst, 1, OpMul, OpAdd, PopUserVar, 1,
				PushVar, 0, PushUserVar, 1, CallSystem, 0, 0, 0,
				PushFlag, 0, If, 0, PushConst, 2, SetVar, 1, IfElse, 0, PushFlag, 0, OpNot, PopFlag, 1, IfEnd), 5);
			// PushConst 1 reads the second constant, 3, and user variable 1 prints as V1.
			string E = "X = 2\r\nV1 = X+V1*3\r\nPrint X,V1\r\nif Ready\r\n   set Y = 1\r\nelse\r\n   Busy = !Ready\r\nend\r\n";
			Assert.Equal(E, S);
			Assert.Equal(E, File.ReadAllText(P));
		}

		[Fact]
		public void ParenthesesFollowPrecedence()
		{
			Assert.Equal("X = (X+Y)*V1\r\nX = X-(Y-V1)\r\nX = X-Y-V1\r\n", Run(new float[0],
				PushVar, 0, PushVar, 1, OpAdd, PushUserVar, 1, OpMul, PopVar, 0,
				PushVar, 0, PushVar, 1, PushUserVar, 1, OpSub, OpSub, PopVar, 0,
				PushVar, 0, PushVar, 1, OpSub, PushUserVar, 1, OpSub, PopVar, 0));
		}

		[Fact]
		public void UnaryOperatorsStayOnTheirTerm()
		{
			Assert.Equal("X = -Y*~V2\r\n", Run(new float[0], PushVar, 1, OpMinus, PushUserVar, 2, OpInv, OpMul, PopVar, 0));
		}

		[Fact]
		public void FunctionArgumentsGoInsideTheCall()
		{
			Assert.Equal("X = Max(Time(),Abs(Y))\r\n", Run(new float[0],
				CallSystem, 2, 0, 0, PushVar, 1, CallSystem, 3, 0, 0, CallSystem, 4, 0, 0, PopVar, 0));
		}

		[Fact]
		public void LoopsAreRebuilt()
		{
			Assert.Equal("for V1 = 1 to 10 step 2\r\n   Print V1\r\nend\r\nwhile V1<10\r\n   V1 = V1+1\r\nend\r\n", Run(new float[] { 1, 10, 2 },
				PushConst, 0, For, 1, PushConst, 1, 0, 0, PushUserVar, 1, CallSystem, 0, 0, 0, PushConst, 2, ForStep, 1, 0, 0,
				PushUserVar, 1, PushConst, 1, OpLess, While, 0, PushUserVar, 1, PushConst, 0, OpAdd, PopUserVar, 1, WhileEnd, 0));
		}

		[Fact]
		public void StringAndNaNConstant()
		{
			Assert.Equal("Print ,\"Hi\"\r\n", Run(new float[] { float.NaN }, PushConst, 0, Skip, 2, 'H', 'i', CallSystem, 0, 0, 0));
		}

		[Fact]
		public void LineMarkersGiveBlankLines()
		{
			Assert.Equal("X = Y\r\n\r\n\r\nY = X\r\n", Run(new float[0], 0xF0, 1, PushVar, 1, PopVar, 0, 0xF0, 4, PushVar, 0, PopVar, 1));
		}

		[Fact]
		public void NullGivesNullAndNoFile()
		{
			Assert.Null(Decompiler.Decompile(null, 7));
			Assert.False(File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Decompile7.dcp"));
		}
	}
}
