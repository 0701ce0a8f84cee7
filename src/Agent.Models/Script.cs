/*
 * Plain data holder for one script, keyed by the int ScriptNumber and linked to a patient by
 * PatientId. It carries drug code and name text as well as an optional Drug object.
 */
using System;

namespace Agent.Models
{
    public class Script
    {
        public int ScriptNumber { get; set; }
        public int PatientId { get; set; }
        /// <summary>
        /// Both dates are nullable, and the example leaves DateDispensed null for script 102.
        /// </summary>
        public DateTime? DateDispensed { get; set; }
        public DateTime? DateScripted { get; set; }
        public string DrugCode { get; set; }
        public string DrugName { get; set; }
        public Drug Drug { get; set; }
        public string Direction1 { get; set; }
        public string Status { get; set; }
        public decimal Qty { get; set; }
        public int NumOfRepeats { get; set; }
        public int DispenseNo { get; set; }
        public string Type { get; set; }
        public string PreviousScriptNumber { get; set; }
        public string AUSTR { get; set; }
        public string Barcode { get; set; }
    }
}
