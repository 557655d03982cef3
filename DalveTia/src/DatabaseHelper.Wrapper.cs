/*
 * Holds a decimal value, a date kept as text, and a count.
 */
namespace DalveTia
{
    public class Wrapper
    {
        public decimal Value {get;set;}
        public string Date {get;set;}

        public int Count { get; set; }
    }
}
