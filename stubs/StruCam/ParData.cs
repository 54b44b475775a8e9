// Stand-in for the host's TALLENEX.StruCam library: par files (KEY value lines), enum parsing, the host's token check.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace TALLENEX.StruCam.Utility
{
    /// <summary>
    /// A par file: one parameter a line, its key, the separator, then its value (the rest of the line).
    /// A key may stand on several lines (a list). Blank lines and lines starting with # are skipped.
    /// </summary>
    public class ParData
    {
        private readonly string mFileName;
        private readonly List<KeyValuePair<string, string>> mParameters = new List<KeyValuePair<string, string>>();

        public ParData(string fileName)
        {
            mFileName = fileName;
        }

        public char ParameterSeparator { get; set; } = ' ';

        public bool Load()
        {
            if (!File.Exists(mFileName))
            {
                return false;
            }

            mParameters.Clear();
            foreach (string fileLine in File.ReadAllLines(mFileName))
            {
                string line = fileLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                int separator = line.IndexOf(ParameterSeparator);
                string key = separator < 0 ? line : line.Substring(0, separator);
                string value = separator < 0 ? string.Empty : line.Substring(separator + 1).Trim();
                mParameters.Add(new KeyValuePair<string, string>(key.ToUpperInvariant(), value));
            }

            return true;
        }

        /// <summary>The value of the key's first line; empty where the key is absent.</summary>
        public string GetParameterValue(string key)
        {
            List<string> values = new List<string>();
            return GetParameterValueArray(key, ref values) ? values[0] : string.Empty;
        }

        /// <summary>Adds the value of every line of the key; false where there is none.</summary>
        public bool GetParameterValueArray(string key, ref List<string> values)
        {
            int count = values.Count;
            foreach (KeyValuePair<string, string> parameter in mParameters)
            {
                if (parameter.Key == key.ToUpperInvariant())
                {
                    values.Add(parameter.Value);
                }
            }

            return values.Count > count;
        }

        public bool ProcessOnOff(string key, bool defaultValue)
        {
            string value = GetParameterValue(key).ToUpperInvariant();
            return value == "ON" || (value != "OFF" && defaultValue);
        }

        public double ProcessDouble(string key, double defaultValue)
        {
            return double.TryParse(GetParameterValue(key), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;
        }

        public int ProcessInt(string key, int defaultValue)
        {
            return int.TryParse(GetParameterValue(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        }

        public char ProcessChar(string key, char defaultValue)
        {
            string value = GetParameterValue(key);
            return value.Length > 0 ? value[0] : defaultValue;
        }
    }

    public static class Utility
    {
        /// <summary>Parses an enum's name, ignoring case; numbers and unknown names fail.</summary>
        public static bool EnumTryParse<T>(string text, out T value) where T : struct, Enum
        {
            return Enum.TryParse(text, true, out value) && Enum.IsDefined(typeof(T), value) && !char.IsDigit(text.Trim()[0]);
        }

        public static void WriteBanner(string text)
        {
            Console.WriteLine(text);
        }
    }
}

namespace TALLENEX.StruCam.Security
{
    public static class Security
    {
        /// <summary>The host's token: true only for a GUID.</summary>
        public static bool IsAGuid(string token)
        {
            return Guid.TryParse(token, out _);
        }
    }
}
