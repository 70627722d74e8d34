/*
 * Breaks a formula at the characters + - * : / into two aligned lists, where operator i stands
 * between operands i and i+1. For example, "a + b*c" gives operands a, b, c and operators +, *.
 */
using System.Collections.Generic;

namespace Base
{
    public class MathHelper
    {
        public static List<string> getOperands(string formula)
        {
            var operands = new List<string>();

            foreach (var operand in formula.Split('+', '-', '*', ':', '/'))
            {
                operands.Add(operand.Trim());
            }

            return operands;
        }

        public static List<string> getOperators(string formula)
        {
            var operators = new List<string>();
            char[] separators = { '+', '-', '*', ':', '/' };

            while (formula.Length > 0)
            {
                int index = formula.IndexOfAny(separators);
                if (index == -1)
                {
                    break;
                }

                // Drops the text before the operator so that it sits at index 0.
                formula = formula.Remove(0, index);

                operators.Add(formula[0].ToString());

                formula = formula.Remove(0, 1);
            }

            return operators;
        }
    }
}
