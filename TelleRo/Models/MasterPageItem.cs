/*
 * Pairs a title with a System.Type value, storing the type itself rather than an instance of it.
 */
using System;
namespace TelleRo.Models
{
    public class MasterPageItem
    {
        public string Title { get; set; }

        public Type TargetType { get; set; }
    }
}
