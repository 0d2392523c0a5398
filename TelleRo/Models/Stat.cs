/*
 * Pairs an integer value with an integer count.
 */
namespace TelleRo.Models
{
    public class Stat
    {
        public int Value { get; set; }

        public int Count { get; set; }
    }
}
