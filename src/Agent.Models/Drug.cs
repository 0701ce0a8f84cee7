/*
 * Plain data holder for a drug's identity and product details, all strings except PackSize, a
 * decimal that the example sets to 20 or 1.
 */
namespace Agent.Models
{
    public class Drug
    {
        public string Code { get; set; }
        public string DrugName { get; set; }
        public string Form { get; set; }
        public string Strength { get; set; }
        public string GenericCode { get; set; }
        public string AltName { get; set; }
        public string Schedule { get; set; }
        public string Barcode { get; set; }
        public string AUSTR { get; set; }
        public decimal PackSize { get; set; }
    }
}
