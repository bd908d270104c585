using System.Collections.Generic;

namespace Syvetix.EFP.EFPCommon
{
    /// <summary>
    /// Puerto Rico W-2 box 16 rules: the exempt salaries A to I fill at most three coded boxes.
    /// </summary>
    public class SpecialForPR
    {
        public class PRBox16Amount
        {
            public string Code { get; set; }
            public decimal Value { get; set; }
        }

        public class PRBox16Result
        {
            public List<string> Errors { get; } = new List<string>();
            public PRBox16Amount Box16 { get; set; }
            public PRBox16Amount Box16a { get; set; }
            public PRBox16Amount Box16b { get; set; }
        }

        /// <summary>
        /// The amounts above zero, in code order A to I, fill Box16, Box16a and Box16b, each with
        /// its letter as Code. More than three is an error, and then no box is filled.
        /// </summary>
        public PRBox16Result ValidatePRBox16Codes(int year, decimal a, decimal b, decimal c, decimal d, decimal e, decimal f, decimal g, decimal h, decimal i)
        {
            PRBox16Result result = new PRBox16Result();
            List<PRBox16Amount> amounts = new List<PRBox16Amount>();
            decimal[] values = { a, b, c, d, e, f, g, h, i };
            for (int n = 0; n < values.Length; n++)
            {
                if (values[n] > 0)
                    amounts.Add(new PRBox16Amount { Code = ((char)('A' + n)).ToString(), Value = values[n] });
            }
            if (amounts.Count > 3)
            {
                result.Errors.Add(string.Format("{0}: {1} box 16 codes have amounts, but at most 3 can be reported.", year, amounts.Count));
                return result;
            }
            if (amounts.Count > 0) result.Box16 = amounts[0];
            if (amounts.Count > 1) result.Box16a = amounts[1];
            if (amounts.Count > 2) result.Box16b = amounts[2];
            return result;
        }
    }
}
