/*
 * One entry of a model's versions.json list.
 */
using System;

namespace RentaZo.Models
{
    public class Versions
    {
        public String Version { get; set; }
    }
}
