using System;
using XCD_Compiler;
using IMC = XCD_Compiler.Compiler.IMC;

namespace Example
{
	public static class Program
	{
		public static void Main()
		{
			byte[] Code =
			{
				(byte)IMC.PushConst, 0, (byte)IMC.For, 1, (byte)IMC.PushConst, 1, 0, 0,				// for V1 = 1 to 3
				(byte)IMC.PushVar, 0, (byte)IMC.PushUserVar, 1, (byte)IMC.OpMul, (byte)IMC.PopVar, 1,	// Y = X*V1
				(byte)IMC.PushVar, 1, (byte)IMC.CallSystem, 0, 0, 0,								// Print Y
				(byte)IMC.PushConst, 0, (byte)IMC.ForStep, 1, 0, 0									// step 1
			};
			float[] Const = { 1, 3 };
			// 16 header bytes, 27 code bytes and 8 constant bytes give 51 bytes in all.
			byte[] Script = new byte[16 + Code.Length + 4 * Const.Length];							// Header, code, constants
			BitConverter.GetBytes((short)16).CopyTo(Script, 4);									// Code start
			BitConverter.GetBytes((short)Code.Length).CopyTo(Script, 6);						// Code length
			BitConverter.GetBytes((short)(16 + Code.Length)).CopyTo(Script, 12);				// Constants
			Code.CopyTo(Script, 16);
			Buffer.BlockCopy(Const, 0, Script, 16 + Code.Length, 4 * Const.Length);
			Console.Write(Decompiler.Decompile(Script, 1));
		}
	}
}
