using System;

namespace App
{
    public class RedactionDictionaryEntry
    {
        private string iValue;
        private int iTimePeriod;

        private System.Text.RegularExpressions.Regex iCompiledValue;

        public string Value
        {
            get
            {
                return iValue;
            }
        }

        /// <summary>
        /// Gets the compiled value.
        /// </summary>
        /// <value>
        /// The compiled value.
        /// </value>
        public System.Text.RegularExpressions.Regex CompiledValue
        {
            get
            {
                return iCompiledValue;
            }
        }

        public int TimePeriod
        {
            get
            {
                return iTimePeriod;
            }
        }

        /// <summary>
        /// TimePeriod is counted in months back from now. For example, 6 gives a date six months
        /// ago, and the default of 0 gives the current time.
        /// </summary>
        public DateTime ActiveBeforeDate { get { return DateTime.Now.AddMonths(-1 * TimePeriod); } }

        /// <summary>
        /// Gets a value indicating whether [exact match].
        /// </summary>
        /// <value>
        /// <c>true</c> if [exact match]; otherwise, <c>false</c>.
        /// </value>
        public bool ExactMatch { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RedactionDictionaryEntry"/> class.
        /// </summary>
        /// <param name="aCode">A code.</param>
        public RedactionDictionaryEntry(string aCode)
            : this(aCode, 0)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RedactionDictionaryEntry"/> class.
        /// </summary>
        /// <param name="aCode">A code.</param>
        /// <param name="aTimePeriod">A time period.</param>
        public RedactionDictionaryEntry(string aCode, int aTimePeriod)
        {
            ExactMatch = false;
            // A leading '!' marks an exact-match code. The marker is removed before the value is
            // stored, so "!F10" is stored as "F10" with ExactMatch set.
            if (aCode.StartsWith("!"))
            {
                aCode = aCode.Substring(1); //Remove '!'
                ExactMatch = true;
            }

            iValue = aCode;
            // The regex matches the code as a whole word, ignoring case. Escaping keeps characters
            // such as '.' literal. This regex is separate from ContainsText, which uses ExactMatch
            // and StartsWith instead.
            iCompiledValue = new System.Text.RegularExpressions.Regex(@"\b" + System.Text.RegularExpressions.Regex.Escape(aCode) + @"\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            this.iTimePeriod = aTimePeriod;
        }

        public override string ToString()
        {
            return string.Format("Value: {0} Period: {1}, Exact: {2} ", Value, TimePeriod, ExactMatch);
        }
    }
}
