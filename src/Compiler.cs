namespace XCD_Compiler
{
	public static class Compiler
	{
		/// <summary>
		/// These values are the bytes stored in scripts, so reordering or inserting members changes
		/// the meaning of existing code.
		/// </summary>
		public enum IMC : byte
		{
			PushVar = 1, PushUserVar, PushFlag, PushConst, Skip, CallSystem,	// Terms (0 is no instruction)
			OpMinus, OpInv, OpNot,												// Unary operators
			OpAnd, OpOr, OpXor, OpEqu, OpNequ, OpLess, OpMore, OpLessEqu, OpMoreEqu,
			OpAdd, OpSub, OpMul, OpDiv,											// Binary operators
			PopVar, PopUserVar, PopFlag, SetVar, SetFlag,						// Assignments
			If, For, While, ForStep, IfElse, IfEnd, WhileEnd					// Structures
		}

		public struct Command
		{
			public bool Function;				// Returns a value and can stand in an expression
			public int nArgs;					// Arguments of a function call
			public Command(bool F, int N)
			{
				Function = F;
				nArgs = N;
			}
		}

		/// <summary>
		/// CallSystem's first operand indexes both Commands and ComTable, so the two must keep the
		/// same length and order.
		/// </summary>
		public static readonly string[] Commands = { "Print", "Wait", "Time", "Abs", "Max" };
		public static readonly Command[] ComTable =
		{
			new Command(false, 0), new Command(false, 0), new Command(true, 0), new Command(true, 1), new Command(true, 2)
		};
		/// <summary>
		/// PushVar operand 0 reads X, while user variables print as V1, V2.
		/// </summary>
		public static readonly string[] varNames = { "X", "Y", "Z" };		// System variables
		public static readonly string[] flagNames = { "Ready", "Busy" };	// System flags
	}
}
