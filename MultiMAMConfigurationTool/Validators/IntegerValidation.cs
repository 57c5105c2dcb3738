/*
 * WPF validation rule that accepts a string parsing to an integer between Min and Max inclusive.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace MultiMAMConfigurationTool.Validators
{
    public class IntegerValidation : ValidationRule
    {
        private int _min;
        private int _max;

        public IntegerValidation()
        {
        }

        public int Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public int Max
        {
            get { return _max; }
            set { _max = value; }
        }

        /// <summary>
        /// An empty string counts as 0 and is range-checked, so with Min and Max left at 0 only 0
        /// or empty passes. Null, a non-string, a bad format or an overflow is caught and reported
        /// as invalid with the exception's message.
        /// </summary>
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            var intValue = 0;

            try
            {
                if (((String) value).Length > 0)
                {
                    intValue = int.Parse((String) value);
                }
            }
            catch (Exception e)
            {
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }

            if ((intValue < Min) || (intValue > Max))
            {
                return new ValidationResult(false, "Please enter an val in the range: " + Min + " - " + Max + ".");
            }
            return new ValidationResult(true, null);
        }
    }
}
