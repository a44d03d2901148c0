using System;

namespace lorroTec
{
    /// <summary>
    /// Command line argument abstraction.
    /// </summary>
    /// <example>
    /// Vitals_PDFRenderer.exe -pipename=VitalsPDFPipe -headerlen=50 -datalen=6530
    /// 
    /// Argument Name = pipename
    /// Argument Value = VitalsPDFPipe
    /// Argument 2 Name = headerlen
    /// Argument 2 Value = 50
    /// </example>
    class Argument
    {
        public enum ArgumentType
        {
            String,
            Int
        }

        public ArgumentType ArgType;
        public string Arg = string.Empty;
        public string Value = string.Empty;
        public int IntValue;

        /// <summary>
        /// Parse a string into an argument object.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Argument Parse(string value)
        {
            // "-a=b=c" splits into three parts and leaves both Arg and Value empty. The leading
            // dash is kept in Arg.
            string[] split = value.Split(new char[1] { '=' });
            Argument arg = new Argument();

            // We assume a format of -argument=value, so if there's two items in the array
            // then set the parsed arguments accordingly.
            if(split.Length == 1)
            {
                arg.Arg = split[0];
            }
            else if (split.Length == 2)
            {
                arg.Arg = split[0];
                arg.Value = split[1];
            }

            // If theres a value, then set it as the argument as well.
            if(!string.IsNullOrEmpty(arg.Value))
            {
                // Only a value that parses as an int is marked Int. Otherwise ArgType stays at its
                // default, String, and IntValue stays 0.
                if(int.TryParse(arg.Value, out arg.IntValue))
                {
                    arg.ArgType = ArgumentType.Int;
                }
            }

            return arg;
        }
    }
}
