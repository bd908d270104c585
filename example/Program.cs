/*
 * Loads the XML file given as the first argument and prints the submitter and reporting date, each
 * employee's state rows, the states with annual withholding and two 1099 data flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvetix.EFP;

// Does the form program's part: loads the XML file named on the command line and prints a few
// query results.
class Program
{
    static string Row(Dictionary<string, object> row)
    {
        // Keys are sorted so that a row prints in the same order every run.
        return string.Join(", ", row.OrderBy(kv => kv.Key).Select(kv => kv.Key + "=" + kv.Value));
    }

    static void Main(string[] args)
    {
        XmlDataProvider provider = new XmlDataProvider(args[0]);
        Console.WriteLine("Submitter: " + provider.SubmitterCompanyName + ", reporting date " + provider.ReportingDate.ToString("yyyy-MM-dd"));
        foreach (Dictionary<string, object> employee in provider.Employees(null))
        {
            Console.WriteLine("Employee " + employee["EmployeeID"] + " state rows:");
            // The ids from the employee row are fed back as query keys, and each cast throws if
            // its value is not a string.
            foreach (Dictionary<string, object> stateRow in provider.EmployeeForState((string)employee["CompanyID"], (string)employee["EmployeeID"], null))
            {
                Console.WriteLine("  " + Row(stateRow));
            }
        }
        Console.WriteLine("States with annual withholding: " + string.Join(", ", provider.AnnualStateWithholdingStatesWithData));
        Console.WriteLine("Has 1099-MISC data: " + provider.HasAnnual1099MiscData + ", has 1099-NEC data: " + provider.HasAnnual1099NecData);
    }
}
