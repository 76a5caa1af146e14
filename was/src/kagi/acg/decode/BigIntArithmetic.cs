using System;
using System.Text;
using System.Windows.Forms;

namespace kagi.acg.decode
{
    /// <summary>
    /// Decimal arithmetic on non-negative integers held as digit strings or as int arrays with one
    /// digit per element, most significant digit first. There is no subtraction or division.
    /// </summary>
    public  class BigIntArithmetic
    {
        /// <summary>
        /// This is the function which operates on large integers,
        /// from the seed digits of the unscrambled seed.
        /// This method raises a given base to it's power index.
        /// </summary>
        /// <param name="_base">base </param>
        /// <param name="index">index</param>
        /// <returns>Returns the value got after powering operation.</returns>
        public static string pow(string _base, int index)
        {
            // Starting from "1" makes an index of 0 or less return "1", because the loop never
            // runs. For example, pow("16", 2) gives "1" * 16 * 16 = "256".
            string num="1";
            if (debug)
                Console.WriteLine("The operands of pow are " + _base + "  " + index);
            // Each step is a multiply, which is itself repeated addition, so the cost grows with
            // both the index and the size of the base.
            for (int i = 0; i < index; i++)
                num=multiply(num ,_base );
            return num;
        }

        /// <summary>
        /// This is the function which operates on large integers,
        /// from the seed digits of the unscrambled seed.
        /// This method takes in a large integer in the form of string
        /// and multiplies it by the given number.
        /// </summary>
        /// <param name="multiplicand">The number being multiplied.</param>
        /// <param name="baseNumb">The number to multiply by.</param>
        /// <returns>Result of multiplication as string.</returns>
        public static string multiply(string multiplicand, string baseNumb)
        {
            if (debug)
                Console.WriteLine("The operands for multiply are" + multiplicand + "  " + baseNumb);
            // baseNumb is the number of additions to perform, so it must fit in an int. A value of
            // "0" returns "0". For example, multiply("12", "3") adds 12 three times: 12, 24, 36.
            int timesToExecute = Convert.ToInt32(baseNumb);
            int[] mta=toArray(multiplicand);
            int[] sum=toArray("0");
            for (int i = 0; i < timesToExecute; i++)
            {
                // add writes its result into its longer operand. While sum is shorter than mta,
                // mta itself is overwritten and returned, so sum and mta become the same array.
                sum = add(sum, mta);
                // Rebuilding mta from the string separates it from sum again, so each addition
                // uses the original multiplicand.
                mta=toArray(multiplicand);
            }
            if (debug)
                Console.WriteLine("The result of multiplying " + multiplicand + " * " + baseNumb + " is " + sum);
            return tostring(sum);
        }

        /// <summary>
        /// This method converts the given string to array of integers.
        /// </summary>
        /// <param name="number">The number to to be converted.</param>
        /// <returns>The digits of the number.</returns>
        public static int[] toArray(string number)
        {
            // Every character must be a decimal digit, otherwise Convert.ToInt32 throws
            // FormatException. An empty string gives an empty array.
            int[] numb = new int[number.Length];
            for (int i = 0; i < number.Length; i++)
            {
                string num = Convert.ToString(number[i]);
                numb[i] = Convert.ToInt32(num);
            }
            return numb;
        }

        /// <summary>
        /// The function takes two 
        /// different length numbers and starts adding.
        /// </summary>
        /// <param name="operand1">First operand.</param>
        /// <param name="operand2">Second operand.</param>
        /// <returns>Result after add is an array of integers.</returns>
        public static int[] add(int[] operand1, int[] operand2)
        {
            // Adds right to left. The longer operand, or operand1 when the lengths are equal, is
            // used as the result buffer and changed in place, so neither input should be reused
            // afterwards.
            int[] mvnd, shorter;
            int j, i;
            if (!(operand1.Length < operand2.Length))
            {
                i = operand1.Length - 1;
                j = operand2.Length - 1;
                mvnd = operand1;
                shorter = operand2;

            }
            else
            {

                i = operand2.Length - 1;
                j = operand1.Length - 1;
                mvnd = operand2;
                shorter = operand1;
            }
            int k = 0;
            int temp = 0;
            for (int l = i; l >= 0; l--)
            {
                // Once j drops below zero the shorter operand is used up, and only the carry is
                // added to the remaining digits.
                if (j >= 0)
                {
                    temp = mvnd[l] + shorter[j] + k;
                }
                else
                {
                    if (k > 0)
                    {
                        temp = mvnd[l] + k;
                    }
                    else
                        temp = mvnd[l];
                }
                k = 0;
                String num = Convert.ToString(temp);
                // A one-digit total has no carry. At most 9 + 9 + 1 = 19, so the carry is never
                // more than 1.
                if (num.Length > 1)
                {
                    mvnd[l] = temp % 10;
                    k = temp / 10;
                }

                else
                {
                    mvnd[l] = temp;
                }
                j--;
            }


            int[] newAdded;
            // A final carry needs one more leading digit, for example [9,9] + [1] gives [1,0,0].
            // Without a carry, the returned array is the longer input itself.
            if (k != 0)
            {
                newAdded = new int[mvnd.Length + 1];
                newAdded[0] = k;
                for (int l = 1; l < newAdded.Length; l++)
                    newAdded[l] = mvnd[l - 1];
            }
            else
                newAdded = mvnd;
            return newAdded;


        }

        /// <summary>
        /// This function will compost an array of integers to a string representation.
        /// </summary>
        /// <param name="number">An array of integers.</param>
        /// <returns>A string representation of the array.</returns>
        public static string tostring(int[] number)
        {
            // Digits are appended as they are, with no trimming, so [0,4,2] becomes "042".
            StringBuilder buf = new StringBuilder();
            for (int i = 0; i < number.Length; i++)
            {
                buf.Append(number[i]);
            }
            return buf.ToString();

        }


        /// <summary>
        /// This function will act as a wrapper for add(int[],int[]) which can take two strings and return
        /// one string as return value.
        /// </summary>
        /// <param name="operand1">First operand.</param>
        /// <param name="operand2">Second operand.</param>
        /// <returns>Result of the operation.</returns>
        public static string add(string operand1,string operand2)
        {
            // Both strings must contain only decimal digits.
            int[] op1 =toArray(operand1);
            int[] op2=toArray(operand2);
            int[] sum=add(op1,op2);
            return tostring(sum);
        }


        /// <summary>
        /// Static, so this setting is shared by every caller.
        /// </summary>
        public static bool debug = false;

    }

}
