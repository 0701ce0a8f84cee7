/*
 * Plain data holder for a doctor, made up of a code, a display name, first and last names, contact
 * details and a registration number, all unchecked strings.
 */
namespace Agent.Models
{
    public class Doctor
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string PhoneNumber { get; set; }
        public string FaxNumber { get; set; }
        public string RegistrationNumber { get; set; }
    }
}
