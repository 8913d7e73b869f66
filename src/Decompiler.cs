using System;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace XCD_Compiler
{
	public static class Decompiler
	{
		/// <summary>
		/// An expression fragment: Rank is 10 for operands, 0 to 3 for operators and -1 when no
		/// operator was found; ParCount is the number of arguments a function call still has to
		/// absorb.
		/// </summary>
		struct PartialExpr
		{
			public string Expr;
			public int Rank;
			public int ParCount;
			public PartialExpr(string E, int R)
			{
				Expr = E;
				Rank = R;
				ParCount = 0;
			}
			public PartialExpr(string E, int R, int C)
			{
				Expr = E;
				Rank = R;
				ParCount = C;
			}
		}

		private static byte[] Code;					// The Xccu compilation
		private static int cC, nC, cS;				// Code pointer, end code pointer, source lines counter
		private static StreamWriter SW;				// Stream writer to write to destination file

		private static int Jumps;					// XCD file structure pointer to Jumps
		private static int Const;					// XCD file structure pointer to Constants

		private static int Indent;					// Indentation level for nested structures

		/// <summary>
		/// True when the byte at cC starts an operand: a push, a Skip string literal, or a
		/// CallSystem whose command table entry is a function.
		/// </summary>
		private static bool IsTerm()
		{
			return Code[cC] == (byte)Compiler.IMC.PushVar || Code[cC] == (byte)Compiler.IMC.PushUserVar ||
				Code[cC] == (byte)Compiler.IMC.PushFlag || Code[cC] == (byte)Compiler.IMC.PushConst ||
				Code[cC] == (byte)Compiler.IMC.Skip || (Code[cC] == (byte)Compiler.IMC.CallSystem && Compiler.ComTable[Code[cC + 1]].Function);
		}
		/// <summary>
		/// In the code a unary operator follows its operand; it is consumed and returned as a
		/// prefix. Any other byte is left in place.
		/// </summary>
		private static string GetUnaryOp()
		{
			switch ((Compiler.IMC)Code[cC++])
			{
				case Compiler.IMC.OpMinus:
					return "-";
				case Compiler.IMC.OpInv:
					return "~";
				case Compiler.IMC.OpNot:
					return "!";
			}
			cC--;
			return "";
		}
		/// <summary>
		/// Ranks: 0 for bitwise or logical, 1 for comparisons, 2 for additive, 3 for
		/// multiplicative. A non-operator byte is left in place.
		/// </summary>
		private static PartialExpr GetBinaryOp()
		{
			switch ((Compiler.IMC)Code[cC++])
			{
				case Compiler.IMC.OpAnd:
					return new PartialExpr("&", 0);
				case Compiler.IMC.OpOr:
					return new PartialExpr("|", 0);
				case Compiler.IMC.OpXor:
					return new PartialExpr("^", 0);
				case Compiler.IMC.OpEqu:
					return new PartialExpr("=", 1);
				case Compiler.IMC.OpNequ:
					return new PartialExpr("<>", 1);
				case Compiler.IMC.OpLess:
					return new PartialExpr("<", 1);
				case Compiler.IMC.OpMore:
					return new PartialExpr(">", 1);
				case Compiler.IMC.OpLessEqu:
					return new PartialExpr("<=", 1);
				case Compiler.IMC.OpMoreEqu:
					return new PartialExpr(">=", 1);
				case Compiler.IMC.OpAdd:
					return new PartialExpr("+", 2);
				case Compiler.IMC.OpSub:
					return new PartialExpr("-", 2);
				case Compiler.IMC.OpMul:
					return new PartialExpr("*", 3);
				case Compiler.IMC.OpDiv:
					return new PartialExpr("/", 3);
			}
			cC--;
			return new PartialExpr("", -1);
		}
		/// <summary>
		/// Constants are 4-byte floats, so index 5 reads at Const + 20.
		/// </summary>
		private static float GetConst(int Ind)
		{
			return BitConverter.ToSingle(Code, Const + 4 * Ind);
		}
		private static PartialExpr Term()
		{
			string Term;
			int Pars=0;
			Compiler.IMC cI = (Compiler.IMC)Code[cC++];
			if (cI == Compiler.IMC.PushVar)
			{
				Term = Compiler.varNames[Code[cC++]];
			}
			else if (cI == Compiler.IMC.PushUserVar)
			{
				Term = 'V' + Code[cC++].ToString(CultureInfo.InvariantCulture);
			}
			else if (cI == Compiler.IMC.PushFlag)
			{
				Term = Compiler.flagNames[Code[cC++]];
			}
			else if (cI == Compiler.IMC.PushConst)
			{
				float N = GetConst(Code[cC++]);
				// A NaN constant produces empty text, which Pair drops when joining arguments.
				Term = (Single.IsNaN(N)) ? "" : N.ToString(CultureInfo.InvariantCulture);
			}
			else if (cI == Compiler.IMC.CallSystem)
			{
				// The "()" placeholder is filled by Pair with the preceding operands, and ParCount
				// starts at the command's argument count. Two bytes after the command index are
				// skipped.
				Term = Compiler.Commands[Code[cC]] + "()";
				Pars = Compiler.ComTable[Code[cC]].nArgs;
				cC += 3;
			}
			else
			{
				// Skip literal: a length byte, then that many bytes taken as characters.
				Term = "\"";
				int Len = Code[cC++];
				for (int i = 0; i < Len; i++) Term += (char)Code[cC++];
				Term += "\"";
			}
			string Unary = GetUnaryOp();
			return new PartialExpr(Unary + Term, 10, Pars);
		}
		/// <summary>
		/// If the next term is a function still needing arguments, Left is inserted inside its
		/// parentheses, with a comma when arguments are already there. Otherwise following terms
		/// are folded recursively until an operator is reached. Example: a, b, c, OpSub, OpSub
		/// gives "a-(b-c)", because Right is wrapped when its rank is less than or equal to the
		/// operator's.
		/// </summary>
		private static PartialExpr Pair(PartialExpr Left)
		{
			PartialExpr Op, Right = Term();
			while (IsTerm() || Right.ParCount > 0)
			{
				if (Right.ParCount > 0)
				{
					if (Left.Expr.Length > 0)
					{
						int pos = Right.Expr.IndexOf('(')+1;
						if (Right.Expr[pos] != ')') Left.Expr += ",";
						Right.Expr = Right.Expr.Insert(pos, Left.Expr);
					}
					Right.ParCount--;
					return Right;
				}
				Right = Pair(Right);
			}
			Op = GetBinaryOp();
			if (Op.Rank >= 0)
			{
				if (Left.Rank < Op.Rank)
				{
					Left.Expr = '(' + Left.Expr + ')';
				}
				if (Right.Rank <= Op.Rank)
				{
					Right.Expr = '(' + Right.Expr + ')';
				}
				Op.Expr = Left.Expr + Op.Expr + Right.Expr;
			}
			else
			{
				// With no operator, the two fragments are consecutive arguments, so they are
				// joined with a comma.
				Op.Expr = Left.Expr;
				if (Right.Expr!="") Op.Expr += ","+Right.Expr;
			}
			return Op;
		}
		private static string Expression()
		{
			PartialExpr Left = Term();
			while (IsTerm())
			{
				Left = Pair(Left);
			}
			return Left.Expr;
		}

		private static string Indentation() { return new string(' ', 3 * Indent); }

		public static string DecompileBlock()
		{
			string S = "";
			string T = "";
			while (cC < nC)
			{
				// Bytes of 240 or more are line markers. The low 4 bits and the next byte form the
				// source line, so 0xF1 0x05 gives 261, and blank lines are added until cS reaches
				// it.
				if (Code[cC] >= 240)
				{
					int LC = ((Code[cC++] & 0x0F) << 8)+Code[cC++];
					while (cS < LC)
					{
						S += "\r\n";
						cS++;
					}
					continue;
				}

				T = "";
				if (IsTerm())
				{
					T = Expression();
				}
				// The opcode after the optional expression decides the statement; the expression
				// becomes its value or argument.
				switch ((Compiler.IMC)Code[cC++])
				{
					case Compiler.IMC.PopVar:
						T = Indentation() + Compiler.varNames[Code[cC++]] + " = " + T;
						break;
					case Compiler.IMC.PopUserVar:
						T = Indentation() + 'V' + Code[cC++].ToString(CultureInfo.InvariantCulture) + " = " + T;
						break;
					case Compiler.IMC.PopFlag:
						T = Indentation() + Compiler.flagNames[Code[cC++]] + " = " + T;
						break;
					case Compiler.IMC.SetVar:
						T = Indentation() + "set " + Compiler.varNames[Code[cC++]] + " = " + T;
						break;
					case Compiler.IMC.SetFlag:
						T = Indentation() + "set " + Compiler.flagNames[Code[cC++]] + " = " + T;
						break;
					case Compiler.IMC.CallSystem:
						T = Indentation() + Compiler.Commands[Code[cC++]] + " " + T;
						cC += 2;
						break;
					case Compiler.IMC.If:
						T = Indentation() + "if " + T + "\r\n";
						cC++;
						Indent++;
						cS++;
						T += DecompileBlock();
						Indent--;
						// After an IfElse return, cC has moved two bytes past that opcode.
						if (Code[cC-2]==(byte)Compiler.IMC.IfElse)
						{
							T += Indentation() + "else\r\n";
							Indent++;
							cS++;
							T += DecompileBlock();
							Indent--;
						}
						T += Indentation() + "end";
						break;
					// The nested block ends at ForStep with the step expression as its last line,
					// and no newline follows it. That text is moved into the header as "step".
					case Compiler.IMC.For:
						T = Indentation() + "for V" + Code[cC++].ToString(CultureInfo.InvariantCulture) + " = " + T + " to ";
						T += Expression();
						cC += 2;
						Indent++;
						cS++;
						string Q = DecompileBlock();
						int pos = Q.LastIndexOf('\n') + 1;
						T += " step " + Q.Substring(pos) + "\r\n";
						T += Q.Substring(0, pos);
						Indent--;
						T += Indentation() + "end";
						break;
					case Compiler.IMC.While:
						T = Indentation() + "while " + T + "\r\n";
						cC++;
						Indent++;
						cS++;
						T += DecompileBlock();
						Indent--;
						T += Indentation() + "end";
						break;
					// Returns the pending expression unindented, so the for case can read it as
					// the step.
					case Compiler.IMC.ForStep:
						cC += 3;
						return S + T;
					case Compiler.IMC.IfElse:
						cC++;
						return S + T;
					case Compiler.IMC.IfEnd:
						return S + T;
					case Compiler.IMC.WhileEnd:
						cC++;
						return S + T;
				}
				// Other opcodes emit the expression alone on its own line.
				S += T + "\r\n";
				cS++;
			}
			return S;
		}
        public static string Decompile(byte[] aCode, int Id)
        {
            if (aCode != null)
            {
                Code = aCode;
                cC = BitConverter.ToInt16(Code, 4);
                nC = cC + BitConverter.ToInt16(Code, 6);
                Jumps = BitConverter.ToInt16(Code, 8);
                Const = BitConverter.ToInt16(Code, 12);
                Indent = 0;
                cS = 1;
                string S = DecompileBlock();
                string P = AppDomain.CurrentDomain.BaseDirectory + "Decompile" + Id.ToString(CultureInfo.InvariantCulture) + ".dcp";
                using (SW = new StreamWriter(P))
                {
                    SW.Write(S);
                }
                return S;
            }
            return null;
        }
    }
}
