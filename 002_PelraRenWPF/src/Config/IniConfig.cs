/*
 * Reads and writes single key=value lines in a plain text INI file at IniPath, matching keys
 * case-insensitively and ignoring any section headers. Each Get, Set or Remove rereads the whole
 * file, and Set and Remove rewrite it, so nothing is cached between calls. The bool and culture
 * properties write their default back when the key is absent, while ImportDbPassword only reads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PelraRen.WPF.Config
{
    public static class IniConfig
    {
        private static string? _iniPath;
        public static string IniPath
        {
            // The default is a relative path, so the file resolves against the process's current
            // directory.
            get => _iniPath ?? "config.ini";
            set => _iniPath = value;
        }

        // --- 讀取指定 key 的值 ---
        private static string? Get(string key, string? defaultValue = null)
        {
            if (!File.Exists(IniPath)) return defaultValue;

            var lines = File.ReadAllLines(IniPath);
            // The lazy group needs at least one character, so a line such as "ImportDbPassword="
            // does not match and yields defaultValue. A line "  IsDebugMode = True " yields
            // "True".
            var regex = new Regex($"^\\s*{Regex.Escape(key)}\\s*=\\s*(.+?)\\s*$", RegexOptions.IgnoreCase);

            // The first matching line wins, whichever section it sits in.
            foreach (var line in lines)
            {
                var match = regex.Match(line);
                if (match.Success)
                    return match.Groups[1].Value;
            }
            return defaultValue;
        }

        // --- 設定指定 key 的值 ---
        private static void Set(string key, string value)
        {
            var lines = File.Exists(IniPath) ? File.ReadAllLines(IniPath).ToList() : new List<string>();
            var regex = new Regex($"^\\s*{Regex.Escape(key)}\\s*=", RegexOptions.IgnoreCase);

            bool found = false;
            for (int i = 0; i < lines.Count; i++)
            {
                if (regex.IsMatch(lines[i]))
                {
                    // Only the first match is replaced, rewritten as key=value without its
                    // original spacing. Later duplicates stay in the file.
                    lines[i] = $"{key}={value}";
                    found = true;
                    break;
                }
            }

            if (!found)
                lines.Add($"{key}={value}");

            File.WriteAllLines(IniPath, lines);
        }

        private static void Remove(string key)
        {
            if (!File.Exists(IniPath)) return;

            var lines = File.ReadAllLines(IniPath).ToList();
            var regex = new Regex($"^\\s*{Regex.Escape(key)}\\s*=", RegexOptions.IgnoreCase);
            // Unlike Set, this removes every matching line. The file is rewritten only when
            // something was removed.
            if (lines.RemoveAll(line => regex.IsMatch(line)) > 0)
                File.WriteAllLines(IniPath, lines);
        }

        // --- 共用 config.ini 參數 ---
        public static bool IsInitialized
        {
            get
            {
                var raw = Get("IsInitialized");
                if (raw == null)
                {
                    Set("IsInitialized", false.ToString());
                    return false; // 預設值
                }
                // Text that bool.TryParse rejects reads as false but is not rewritten.
                return bool.TryParse(raw, out bool val) && val;
            }
            set => Set("IsInitialized", value.ToString());
        }

        public static bool IsDebugMode
        {
            get
            {
                var raw = Get("IsDebugMode");
                if (raw == null) 
                {
                    Set("IsDebugMode", false.ToString());
                    return false; // 預設值
                }
                return bool.TryParse(raw, out var val) && val;
            }
            set => Set("IsDebugMode", value.ToString());
        }

        public static string CultureName
        {
            get
            {
                var culture = Get("CultureName");
                if (string.IsNullOrEmpty(culture))
                {
                    culture = System.Globalization.CultureInfo.CurrentCulture.Name; // 預設使用系統文化
                    Set("CultureName", culture);
                }
                return culture;
            }
            set => Set("CultureName", value ?? "");
        }

        public static string? ImportDbPassword
        {
            get => Get("ImportDbPassword");
            // Null is written as an empty value, which Get then reports as null because its regex
            // needs at least one value character.
            set => Set("ImportDbPassword", value ?? "");
        }

        public static void RemoveImportDbPassword()
        {
            // Set creates the file if it is missing, then Remove drops every ImportDbPassword
            // line. Afterwards the file exists and holds no such key.
            Set("ImportDbPassword", "");
            Remove("ImportDbPassword");
        }
    }
}
