using System;
using System.IO;

namespace RentaZo.Tests
{
    /// <summary>
    /// The checkout's src/ folder, found upwards from the test output.
    /// </summary>
    static class Source
    {
        public static string Dir()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "src", "RentaZo.csproj")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "src");
        }
    }
}
