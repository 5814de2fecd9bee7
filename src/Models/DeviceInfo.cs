using System;
using System.Collections.Generic;

namespace RentaZo.Models
{
    public class DeviceInfo 
    {
        public String Name { get; set; }

        public String Model { get; set; }

        public String Image { get; set; }

        public Dictionary<String, String> Release_notes { get; set; }

        public bool isValid()
        {
            // Valid only when name, model, image and every release note are non-empty; missing
            // notes fail, while an empty notes dictionary still passes.
            if (Release_notes == null)
                return false;
            bool isValid = !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Model) && !string.IsNullOrEmpty(Image);
            foreach (String s in Release_notes.Values)
            {
                if (string.IsNullOrEmpty(s))
                    isValid = false;
            }
            return isValid;
        }
    }
}
