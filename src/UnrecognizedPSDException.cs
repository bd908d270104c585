using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    /// <summary>
    /// Collects the PSD codes that the reporting infos do not know, so they can be thrown together.
    /// </summary>
    public class UnrecognizedPSDException : Exception
    {
        private List<string> unrecognizedPSDInfos = new List<string>();

        public void AddUnrecognizedPSDInfo(string companyName, string kind, string id, string psdCode)
        {
            unrecognizedPSDInfos.Add(string.Format("{0} {1} of company {2}: PSD code {3}", kind, id, companyName, psdCode));
        }

        public bool ThrowMe
        {
            get { return unrecognizedPSDInfos.Count > 0; }
        }

        public override string Message
        {
            get { return "Unrecognized PSD codes: " + string.Join("; ", unrecognizedPSDInfos); }
        }
    }
}
