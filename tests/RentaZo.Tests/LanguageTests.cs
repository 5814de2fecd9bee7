/*
 * Checks the two string tables against the code that uses them. Switching locale must change the
 * texts. Every key looked up in the .cs files must exist in both tables and hold the placeholders
 * the code replaces. Every key bound in XAML must have distinct English and Korean texts in
 * localRes.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RentaZo.Helpers;
using RentaZo.Properties;
using Xunit;

namespace RentaZo.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void ChoosingALanguageSwitchesTheTexts()
        {
            LocalStringResource.GetInstance().ChangeCulture("ko-KR");
            Assert.Equal("ko-KR", LocalStringResource.GetInstance().CurrentCulture);
            Assert.Equal("확인", LocalStringResource.GetInstance()["STR_BTN_CM_OK"]);

            LocalStringResource.GetInstance().ChangeCulture("en-US");
            Assert.Equal("en-US", LocalStringResource.GetInstance().CurrentCulture);
            Assert.Equal("OK", LocalStringResource.GetInstance()["STR_BTN_CM_OK"]);
        }

        /// <summary>
        /// Every key the code looks up, in both tables, holding each placeholder that the code
        /// replaces right after the lookup; image keys name files that exist.
        /// </summary>
        [Fact]
        public void BothTablesHoldEveryKeyTheCodeAsksFor()
        {
            string src = Source.Dir();
            // For GetInstance()["STR_X"].Replace("{n}", n); group 1 is STR_X and group 2 is
            // .Replace("{n}", n). The lazy match stops at the next semicolon or the next
            // GetInstance(), whichever comes first, so two lookups in one statement are split.
            var lookups = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"GetInstance\(\)\[""(\w+)""\]([^;]*?)(?=GetInstance\(\)|;)").Cast<Match>())
                .ToList();
            // A floor on the count, so a regex that stops matching makes the test fail instead of
            // passing over nothing.
            Assert.True(lookups.Count > 30);

            foreach (string locale in new[] { "ko-KR", "en-US" })
            {
                LocalStringResource.GetInstance().ChangeCulture(locale);
                foreach (Match lookup in lookups)
                {
                    string text = LocalStringResource.GetInstance()[lookup.Groups[1].Value];
                    foreach (Match placeholder in Regex.Matches(lookup.Groups[2].Value, @"\.Replace\(""([^""]+)"""))
                        Assert.Contains(placeholder.Groups[1].Value, text);
                    if (lookup.Groups[1].Value.StartsWith("IMG_"))
                        Assert.True(File.Exists(src + text), text);
                }
            }
        }

        [Fact]
        public void EveryXamlBindingFindsItsText()
        {
            var keys = Directory.GetFiles(Source.Dir(), "*.xaml", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"StaticResource Resources\}, Path=(\w+)").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct().ToList();
            Assert.NotEmpty(keys);

            foreach (string key in keys)
            {
                string english = localRes.ResourceManager.GetString(key, new CultureInfo("en-US"));
                string korean = localRes.ResourceManager.GetString(key, new CultureInfo("ko-KR"));
                Assert.False(string.IsNullOrEmpty(english), key);
                Assert.False(string.IsNullOrEmpty(korean), key);
                // The test treats identical English and Korean texts as a failure.
                Assert.NotEqual(english, korean);
            }
        }
    }
}
