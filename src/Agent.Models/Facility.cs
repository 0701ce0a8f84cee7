/*
 * Plain pair of a facility code and a name, with no checks.
 */
namespace Agent.Models
{
    public class Facility
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
