using System;
using System.Collections;
using System.Text;

namespace kagi.acg.decode
{
    /// <summary>
    /// Turns a formatted registration code back into user seed, constant, sequence number and date.
    /// Call intialize first, then decode. The steps pass their results to each other through
    /// fields, so their order matters.
    /// </summary>
    public class DecodeRegCode
    {
        /// <summary>
        /// Allowed maximum size for a seed;
        /// </summary>
        private int seedMax = 20;

        /// <summary>
        /// Allowed maximum constant size.
        /// </summary>
        private int constMax = 3;

        /// <summary>
        /// Sequence length.
        /// </summary>
        private int seq = 3;

        /// <summary>
        /// base map of BASE10numbers to Characters.
        /// </summary>
        private string baseMap;

        /// <summary>
        /// The Base.
        /// </summary>
        private int _base;

        /// <summary>
        /// Table mapping base ten numbers to charcaters.
        /// </summary>
        private Hashtable baseTable;

        /// <summary>
        /// Table mapping base ten charcters to numbers.
        /// </summary>
        private Hashtable reverseBaseTable;

        /// <summary>
        /// This is the ascii digit for the mode of ACG.
        /// </summary>
        private int asciiDigit = 0;

        /// <summary>
        /// This contains the mathematical operations done on the ascii values to convert them
        /// to a relatively large number.
        /// </summary>
        private string arithmeticOps;

        /// <summary>
        /// This contains the scramble order of the seed.
        /// </summary>
        private string scrambleOrder;

        /// <summary>
        /// This contains the check digit.
        /// </summary>
        private string checkDigit = "";

        /// <summary>
        /// Debug mode.
        /// </summary>
        private bool debug=false;

        /// <summary>
        /// Validity of registration code.
        /// </summary>
        private bool validCode = false;

        /// <summary>
        /// Property indicating the validity of the reg code.
        /// </summary>
        public bool isRegCodeValid
        {
            get
            {
                return validCode;
            }
        }

        /// <summary>
        /// This is the string which has the regcode to be decoded.
        /// </summary>
        private string RegCode = "";

        /// <summary>
        /// This is the base ten number got after converting from the code's base.
        /// </summary>
        private string BaseTenNumb;

        /// <summary>
        /// holds the decoded seed. As 45, 30, 67.
        /// </summary>
        private int[] seedInDecimal;


        /// <summary>
        /// Hold the registration code format.
        /// </summary>
        private string regFormat;

        /// <summary>
        /// This holds the userSeed describing the user.
        /// </summary>
        private string userSeed;

        /// <summary>
        /// Value of userseed.
        /// </summary>
        public string UserSeed
        {
            get
            {
                return userSeed;
            }
        }

        /// <summary>
        /// This holds the constant value.
        /// </summary>
        private string constantValue;

        /// <summary>
        /// Value of constant.
        /// </summary>
        public string Constant
        {
            get
            {
                return constantValue;
            }
        }

        /// <summary>
        /// The sequence number of the reg code.
        /// </summary>
        private string sequenceNumber;

        /// <summary>
        /// Value of sequence number.
        /// </summary>
        public string SequenceNumber
        {
            get
            {
                return sequenceNumber;
            }
        }

        /// <summary>
        /// The Registration date.
        /// </summary>
        private string regDate;

        /// <summary>
        /// Value of regDate.
        /// </summary>
        public string RegDate
        {
            get
            {
                return regDate;
            }
        }

        /// <summary>
        /// Indicates if the arithmetic ops were performed okay.
        /// </summary>
        private bool mathOpsOK;
        private int seedSize;

        /// <summary>
        /// This is the constructor.
        /// </summary>
        /// <param name="mode">True to write debug output.</param>
        public DecodeRegCode(bool mode)
        {
            this.debug = mode;
        }

        /// <summary>
        /// This  method intialises the decoding parameters.
        /// </summary>
        /// <param name="configData">A table holding the parameters for decoding.</param>
        public void intialize(Hashtable configData)
        {
            string baseString, baseChar;

            if (this.debug)
                Console.WriteLine(configData);
            seedMax = Convert.ToInt32((string)configData["SDLGTH"]);
            seq = Convert.ToInt32((string)configData["SEQL"]);
            constMax = Convert.ToInt32((string)configData["CONSTLGTH"]);
            arithmeticOps = (string)configData["MATH"];
            // Only 2 and 3 are handled as widths by unDoArithmeticOps.
            asciiDigit = Convert.ToInt32((string)configData["ASCDIG"]);
            scrambleOrder = (string)configData["SCRMBL"];
            _base = Convert.ToInt32((string)configData["BASE"]);
            baseMap = (string)configData["BASEMAP"];
            regFormat = (string)configData["REGFRMT"];
    
            if (this.debug)
            {
                Console.WriteLine("The seed length is : " + seedMax);
                Console.WriteLine("The sequence length is " + seq);
                Console.WriteLine("The constant length is: " + constMax);
            }

            baseTable = new Hashtable();
            reverseBaseTable = new Hashtable();

      
            // baseMap must hold at least _base characters, all distinct. A repeated character
            // makes Hashtable.Add throw ArgumentException. The digit value i maps to baseMap[i] in
            // both directions.
            for (int i = 0; i < _base; i++)
            {
                baseString = i.ToString();
                baseChar = baseMap[i].ToString();
                baseTable.Add(baseString, baseChar);
                reverseBaseTable.Add(baseChar, baseString);
            }
            if (this.debug)
                Console.WriteLine("Base Table: " + baseTable + "\nReverse Table: " + reverseBaseTable);
        }

        /// <summary>
        /// This method will remove format characters applied to the regCode and will store the actual
        /// registration code.
        /// </summary>
        /// <param name="regCode">This is the formatted registraion code which has the format characters in it.</param>
        public void unformatRegCode(string regCode)
        {
            if(debug)
                Console.WriteLine("The formatted regcode is:" + regCode);
            // Walks the format and the code in step. '#' keeps the code character, '^' marks the
            // check digit, and '[' hands the rest to getTailEndOfRegCode. Any other format
            // character is a separator and is dropped.
            bool checkDigitPresent = false;
            StringBuilder buffer = new StringBuilder();
            int regCodeLength = regCode.Length;
            for (int c = 0; c < regCodeLength; c++)
            {
                try
                {
                    char formatToken = regFormat[c];
                    if (formatToken == '#')
                    {
                        buffer.Append(regCode[c]);
                    }
                    else if (formatToken == '^')
                    {
                        checkDigitPresent = true;
                        checkDigit = regCode[c].ToString();
                    }
                    else if(formatToken =='[')
                    {
                        string tailFormat = regFormat.Substring(c, regFormat.Length - c);
                        string tailCode = regCode.Substring(c, regCode.Length - c);
                        buffer.Append(getTailEndOfRegCode(tailFormat, tailCode));
                        break;
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    buffer.Append(regCode.Substring(c, regCodeLength - c));
                    break ;
                }
            }
            RegCode = buffer.ToString();
            if (debug)
                Console.WriteLine("Registraion code is" + RegCode);
            //This code appended to account for no seperator '^ at the last or if it is not present.
            if (!checkDigitPresent)
            {
                // With no '^' in the format, the last code character is taken as the check digit.
                checkDigit = RegCode[RegCode.Length - 1] + "";
                RegCode = RegCode.Substring(0, RegCode.Length );
            }
            if (debug)
            {
                Console.WriteLine("The regcode is : " + RegCode + " and the check digit is " + checkDigit);
            }
        }

        /// <summary>
        /// This will extract any reg code at the end of the tail
        /// which has seperators '[' and ']' in it.
        /// </summary>
        /// <param name="tailFormat">The remaining format.</param>
        /// <param name="tailCode">The remaining code.</param>
        /// <returns>Returns the rest of code.</returns>
        public string getTailEndOfRegCode(string tailFormat,string tailCode)
        {
              // Only the two-character sequences \[ and \] are removed. A bare bracket stays in
              // the format and takes up a position.
              tailFormat=tailFormat.Replace("\\[", "");

              tailFormat = tailFormat.Replace("\\]","");
              Console.WriteLine(tailFormat + " " + tailCode);
               
            
            StringBuilder buffer = new StringBuilder();
            int i;
            // Format and code positions line up one to one, and only '#' positions are kept. Code
            // characters beyond the end of the format are appended unchanged.
            for (i = 0; i < tailFormat.Length; i++)
            {
             
                char token = tailFormat[i];
                if (token == '#')
                {
                    try
                    {
                        buffer.Append(Convert.ToString(tailCode[i]));
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        break;
                    }
                }
            }
            if (i < tailCode.Length)
            {
                buffer.Append(tailCode.Substring(i,tailCode.Length-i));
            }
            Console.WriteLine(buffer.ToString());
            return buffer.ToString();
        }
        

        /// <summary>
        /// Weights the character values from the rightmost character leftwards with 2, 1, 2, and so
        /// on. The products are summed, and the sum modulo the base selects the expected check
        /// character. For example, in base 10 with an identity map, "12" gives 2*2 + 1*1 = 5, so
        /// the check character is "5". The result is stored in validCode, not returned.
        /// </summary>
        public void verifyCheckDigit(string code, string checkDigit)
        {
            int i = 0;
            int factor = 2;
            try
            {
                

                for (int l = (code.Length-1); l >=0; l--)
                {
                    string digit = Convert.ToString(code[l]);
                    string num = (string)reverseBaseTable[digit];
                    if (debug)
                        Console.WriteLine("Digit: " + digit + "Value : " + num);
                    int num1 = Convert.ToInt32(num);
                    num1 = factor * num1;
                    i = i + num1;
                    if (factor == 2)
                        factor = 1;
                    else
                        factor = 2;
                }
            }
            catch (Exception)
            {
                // An exception ends the loop, but the partial sum reached so far is still compared
                // below.
                Console.WriteLine("Invalid reg code for the selected config Data");
             }


            // i is never negative, so lastDigit is in 0.._base-1 and always has an entry in
            // baseTable.
            int lastDigit = i % _base;
            
            string calculatedCheckDigit = (string)baseTable[(lastDigit)+""];
            if (debug)
                Console.WriteLine("The calculated check Digit is :" + calculatedCheckDigit + " and that from regcode is:" +checkDigit);
            if (calculatedCheckDigit.Equals(checkDigit))
            {
                this.validCode = true;
                if (debug)
                    Console.WriteLine("The check digit is verified.");
            }
            else
            {
                this.validCode = false;
            }
        }

        /// <summary>
        /// This method converts the given number to BaseTen.
        /// </summary>
        public void convertToBaseTen()
        {
            // Reads RegCode as a number in base _base, scanning from the rightmost character
            // upwards. For example, in base 16 with a map starting "0123456789ABCDEF", "1A" gives
            // 10*1 + 1*16 = 26.
            int lengthToConvert = RegCode.Length;
            string multiplicand;
            string product;
            string numberInBaseTen = "0";
            string _base = Convert.ToString(this._base);
            int codePos = lengthToConvert - 1;
            for (int i = 0; i < lengthToConvert; i++)
            {
                // The power is rebuilt from "1" at every position, so the work grows roughly with
                // the square of the code length.
                multiplicand = BigIntArithmetic.pow(_base, i);
                string num=(string)reverseBaseTable[Convert.ToString(RegCode[codePos])];
                product = BigIntArithmetic.multiply(multiplicand, num);
                numberInBaseTen = BigIntArithmetic.add(numberInBaseTen, product);
                codePos--;
            }
            if (debug)
                Console.WriteLine("The number after converting to base ten is" + numberInBaseTen);
            BaseTenNumb = numberInBaseTen;
           
        }

        /// <summary>
        /// This method will undo the arithmetic operations done while encoding, so that we will get the
        /// ascii values of the characters which are in the scrambled order.
        /// </summary>
        public void unDoArithmeticOps()
        {
                // BaseTenNumb is cut into fixed-width groups, one per seed character. A single
                // leading zero is added when the length is not a multiple of the width.
                if (asciiDigit == 2)
                {
                    if (BaseTenNumb.Length % 2 != 0)
                        BaseTenNumb = "0" + BaseTenNumb;
                    seedInDecimal = new int[BaseTenNumb.Length / 2];

                }
                else if (asciiDigit == 3)
                {
                    if (BaseTenNumb.Length % 3 != 0)
                        BaseTenNumb = "0" + BaseTenNumb;
                    seedInDecimal = new int[BaseTenNumb.Length / 3];

                }
                else
                    seedInDecimal = null;
      
            // For example, width 2 and "7265" give 72 and 65.
            int start = 0, end = asciiDigit;
            seedSize = 0;
            for (int i = 0; i < seedInDecimal.Length; i++)
            {
                seedInDecimal[i] = Convert.ToInt32(BaseTenNumb.Substring(start, end - start));
                seedSize++;
                start = end;
                end = end + asciiDigit;
                if (debug)
                {
                    if (i == 0)
                        Console.WriteLine("The decimal number is: ");
                    Console.WriteLine(seedInDecimal[i] + " ");
                }
            }
            //This will perform the arithmetic operations done while scrambling set of
            //ascii numbers of seed.
            //This will seperate the array into indivual operations.
            if(debug)
                Console.WriteLine("The arithmetic ops are." + arithmeticOps);
            //while encoding,some operations are reapeated continuesly causing a .
            //e.g. 2a,2a,--3s these will convert to 2a,-,3s when they are seperated out by comma,
            // so replace -,- by a -.
            string ops = arithmeticOps.Replace(",,", ",");
            string[] operations = ops.Split(',');
            //This will hold the operands and operator.
            int opSize = 0;
            // Operation n applies to group n, so there must not be more operations than groups.
            for (int position = 0; position < operations.Length - 1; position++)
            {
                string op = operations[position];
                opSize++;
                int num = 0;
                char code = ' ';
                try
                {
                     // A token with no number, such as "R", leaves num at 0.
                     num = Convert.ToInt32(op.Substring(0, op.Length - 1));
                }
                catch (Exception)
                {

                }
                code = op[op.Length - 1];
                //This will separate the typle into operand and operator.
                if (debug)
                {
                    Console.WriteLine("The token is :" + op + "operation is" + code + "operand is" + num);
                }
                //This will separate the code and number into operand and operator.

                //This section will do arithmetic operations on the operands.
                switch (code)
                {
                    // Each case reverses one encoding step: A subtracts, S adds, M divides, and R
                    // swaps the two digits.
                    case 'A':
                        seedInDecimal[position] = seedInDecimal[position] - num;
                        break;
                    case 'S':
                        seedInDecimal[position] = seedInDecimal[position] + num;
                        break;
                    case 'M':
                        // An "M" token with operand 0 throws DivideByZeroException.
                        seedInDecimal[position] = seedInDecimal[position] / num;
                        break;
                    case 'R':
                        // With width 3 the last digit is dropped before the swap. For example, 27
                        // becomes "72".
                        if (asciiDigit == 3)
                            seedInDecimal[position] = seedInDecimal[position] / 10;
                        string swapped = (seedInDecimal[position] % 10).ToString() + "" + (seedInDecimal[position] / 10) + "";
                        seedInDecimal[position] = Convert.ToInt32(swapped);
                        break;

                }
                if (debug)
                    Console.WriteLine(seedInDecimal[position] + " : " + (char)seedInDecimal[position]);
            }//End of the For loop.
            for (int i = 0; i < seedInDecimal.Length; i++)
			{
                if (debug)
                    Console.WriteLine(seedInDecimal[i] + " ");

            }
            // Succeeds only when every group received exactly one operation. Otherwise decode
            // skips unScrambleSeed.
            if (seedSize != opSize)
            {
                mathOpsOK = false;
            }
            else
                mathOpsOK = true;
        }


        /// <summary>
        /// This method will perform the actuall unscrambling of the seed.
        /// </summary>
        public void unScrambleSeed()
        {
            //Seed is to be initialized to max constant.
            char[] seedActual=new char[seedMax];
            char[] constActual=new char[constMax];
            char[] seqActual=new char[seq];
            // Three digits for the day of the year and one digit for the year.
            char[] regDateActual = new char[4];
            //The scrambledSeed.
            StringBuilder scrambledSeed = new StringBuilder();
            //Get the order of the scramble.
            //Entries while storing the order of scramble had redundancy of the ','
            //Hence this fine tuning.
            string order = scrambleOrder.Replace(",,", ",");
            //To get the positions where each character will go.
            //The various tokens seperated by ',' indicate how a character in the scrambled position is to be unscrambled.
            string[] scOrder = order.Split(',');
           
            //Position is index to get the scrambled char.
            int position=0;
            int numb=0;
            // Token i is a type letter followed by a slot index: U is user seed, C is constant, S
            // is sequence, D is date. It places character i in that slot.
            for(int i=0;i<scOrder.Length-1;i++)
            {
                
              
                try
                {
                    string posToken = scOrder[i];
                    //The first char indicates the type of string which is seed or constant or seq or regdate.
                    string type = posToken.Substring(0, 1);
                    scrambledSeed.Append(Convert.ToString((char)seedInDecimal[i]));
                    string numberPart = posToken.Substring(1, posToken.Length - 1);
                    numb = Convert.ToInt32(numberPart);
                    //This will do the actual unscrambling of the string.
                    if (type.Equals("U"))
                    {
                        seedActual[numb] = (char)seedInDecimal[i];
                    }
                    else if (type.Equals("C"))
                    {
                        constActual[numb] = (char)seedInDecimal[i];
                    }
                    else if (type.Equals("S"))
                    {
                        seqActual[numb] = (char)seedInDecimal[i];
                    }
                    else if (type.Equals("D"))
                    {
                        regDateActual[numb] = (char)seedInDecimal[i];
                    }
                }
                catch (Exception e)
                {
                    // An index out of range is logged and skipped, but position still counts the
                    // token.
                    Console.WriteLine("Exception in unScramble seed. "+e.ToString());
                }
               position++;
               numb++;
            }//End of the For loop.
            // Results are published only when the token count matches the group count. Slots that
            // were never filled stay '\0'.
            if (position == seedSize)
            {
                userSeed = new string(seedActual);
                constantValue = new string(constActual);
                sequenceNumber = new string(seqActual);
                string formattedRegDate=getFormattedDate(new String(regDateActual));
                regDate = formattedRegDate;
                
                if (debug)
                {
                    Console.WriteLine("\nThe scrambled SEED was :" + scrambledSeed.ToString());
                    Console.WriteLine("\nUser seed :" + new string(seedActual));
                    Console.WriteLine("Constant: " + new string(constActual));
                    Console.WriteLine("Sequence :" + new string(seqActual));
                    Console.WriteLine("Date :" + formattedRegDate);
                }
            }
        }

        /// <summary>
        /// This will format the registration is date back to normal.
        /// </summary>
        /// <param name="date">The four character registration date.</param>
        /// <returns>Returns the date formatted as MMMM dd,yyyy.</returns>
        public string getFormattedDate(string date)
        {
            System.Globalization.Calendar cal = new System.Globalization.GregorianCalendar();
            int currentYear = cal.GetYear(DateTime.Now);
            // The first three characters are the day offset and the fourth is the last digit of
            // the year. The decade comes from the current year, and the "20" prefix limits this to
            // the years 2000-2099.
            string theyear = date.Substring(0, date.Length - 1);
            int day=Convert.ToInt32(theyear);
            theyear = "20"+ Convert.ToString((currentYear - 2000) / 10) + Convert.ToString(date[3]);
            currentYear = Convert.ToInt32(theyear);
            if(debug)
                Console.WriteLine("The year is :"+currentYear+" and day of the year is "+day);
            DateTime originalDate = new DateTime(currentYear, 1, 1);
            // Day 0 is January 1, so "0455" means January 1 plus 45 days, which is February 15, in
            // the year ending in 5 of the current decade.
            originalDate = originalDate.AddDays(day);
            string formattedDate = originalDate.ToString("MMMM dd,yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            if(debug)
                Console.WriteLine("The formatted date is:" + formattedDate);
            return formattedDate;
        }

        /// <summary>
        /// This method decodes the regcode provided and decodes the registration code.
        /// </summary>
        /// <param name="code">The registraion code to be decoded.</param>
        /// <returns>Retruns true if the decode was successful else returns false.</returns>
        public bool decode(string code)
        {
            // Returns true whenever no exception escapes, even when the check digit fails, so
            // callers must also read isRegCodeValid.
            try
            {
                unformatRegCode(code);
                verifyCheckDigit(RegCode, checkDigit);
                if (isRegCodeValid)
                {
                    convertToBaseTen();
                    unDoArithmeticOps();
                    if (mathOpsOK)
                        unScrambleSeed();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Decode Exception "+e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method takes in a string which is in key value pair and populates the  Has Table..
        /// </summary>
        /// <param name="configData">string with id-value pair separted by % symbol.</param>
        /// <param name="configParamsTable">Hashtable to be populated.</param>
        public void populateConfigParamTable(string configData, Hashtable configParamsTable)
        {
            string k = configData;
            // Each token has the form KEY:VALUE, and tokens are separated by '%'. Only the first
            // ':' splits a token, so a value may contain ':'.
            string[] tokens = k.Split('%');
            string paramID = null, paramValue = null;

            if(debug)
                Console.WriteLine(configData);

            foreach (string token in tokens)
            {
                try{
                    int i = token.IndexOf(':');
                    // A token without ':' gives IndexOf -1, so Substring throws. The error is
                    // logged and the token skipped.
                    paramID = token.Substring(0, i);
                    paramValue = token.Substring(i + 1, token.Length - (i + 1));
                    try
                    {
                        if (paramValue.Equals((string)null) || paramValue.Equals(""))
                        {
                            // An empty value stops parsing completely, so later tokens are
                            // ignored.
                            return;
                        }
                    }
                    catch (Exception )
                    {
                        return;
                    }
                    if(debug)
                        Console.WriteLine("The key is " + paramID + " The value is " + paramValue);
                    // A duplicate key throws here. It is logged and the first value is kept.
                    configParamsTable.Add(paramID,paramValue);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            
        }
        
    }
   
}
