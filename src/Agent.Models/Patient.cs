/*
 * Plain data holder for a patient, keyed by the int PatientId, with names, address, contact, card
 * numbers, ward, type and status as strings. FacilityCode is matched against Facility.Code, as in
 * the example, where N1 and N2 are saved facilities.
 */
using System;

namespace Agent.Models
{
    public class Patient
    {
        public int PatientId { get; set; }
        /// <summary>
        /// Nullable, so a patient with no birth date keeps null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? DOB { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string Suburb { get; set; }
        public string Gender { get; set; }
        public string FacilityCode { get; set; }
        public string Title { get; set; }
        public string Postcode { get; set; }
        public string PhoneNumer { get; set; }
        public string MedicareCardNo { get; set; }
        public string ConcessionNo { get; set; }
        public string SafetyNetNo { get; set; }
        public string Ward { get; set; }
        public string Type { get; set; }
        public string RepatNo { get; set; }
        public string Note { get; set; }
        public string Status { get; set; }
    }
}
