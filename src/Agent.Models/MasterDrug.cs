/*
 * Plain data holder for one drug row, made up of an int ID and string code, name, strength, AUSTR
 * and barcode.
 */
namespace Agent.Models
{
    public class MasterDrug
    {
        public int ID { get; set; }
        public string DrugCode { get; set; }
        public string DrugName { get; set; }
        public string Strength { get; set; }
        public string AUSTR { get; set; }
        public string Barcode { get; set; }
    }
}
