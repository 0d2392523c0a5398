/*
 * Holds a success flag, a list of per-value counts and an Average typed as object, which keeps
 * whatever JSON type arrives.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class StatsCounter
    {
        public bool Success { get; set; }

        public object Average { get; set; }

        public List<Stat> Stats { get; set; }

    }
}
