/*
 * A language choice: the name shown and its locale code.
 */
using System;

namespace RentaZo.Models
{
    public class Language
    {
        public String Display { get; set; }
        public String Locale { get; set; }
    }
}
