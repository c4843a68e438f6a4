/*
 * Turns INI-style text into a dictionary of section name to key/value map, and parses single
 * values into typed results. The constructor opens a file and passes the stream to Read. Read
 * drops ';' comments and blank lines, gathers sections in file order, and passes them to
 * BuildContent, which folds them into this dictionary and merges repeated sections and keys.
 * Section names are uppercased on read and again by both indexers, so section lookups ignore case
 * while keys stay case-sensitive. The static helpers each take one section map. Those with a
 * default use it only when the key is absent; malformed values still throw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace ModManager
{
    /// <summary>
    /// Inherits Dictionary so callers can enumerate sections directly; each entry is keyed by the
    /// uppercased section name.
    /// </summary>
    public class IniFile : Dictionary<string, Dictionary<string, string>>
    {
        public const string SegmentL = "[";
        public const string SegmentR = "]";
        private const char CommetChar = ';';
        private const char Equal = '=';
        public const char ValueSeprater = ',';

        /// <summary>
        /// Writes each section as a bracketed header, then one "key = value" line per entry, then a
        /// blank line, in the dictionary's enumeration order; comments stripped by Read are not
        /// written back.
        /// </summary>
        void Write(string fileName)
        {
            FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write);
            // OpenOrCreate keeps an existing file's bytes, so truncating here stops a shorter new
            // text from leaving old content after it.
            fs.SetLength(0);
            StreamWriter sw = new StreamWriter(fs, Encoding.Default);
            string k2v2Sep = " = ";

            foreach (var kv in this)
            {
                sw.WriteLine(SegmentL + kv.Key + SegmentR);
                foreach (var kv2 in kv.Value)
                {
                    sw.WriteLine(kv2.Key + k2v2Sep + kv2.Value);
                }
                sw.WriteLine();
            }
            sw.Close();
        }

        /// <summary>
        /// Works in two passes: first build an ordered list of sections and raw pairs, keeping any
        /// repeats, then let BuildContent resolve the repeats into dictionaries.
        /// </summary>
        void Read(Stream src)
        {
            string line;
            var content = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
            // With byte-order-mark detection on, a file with a mark is decoded by that mark, and
            // any other file by Encoding.Default.
            StreamReader sr = new StreamReader(src, Encoding.Default, true);

            int segIndex = 0;
            while (!sr.EndOfStream)
            {
                line = sr.ReadLine();
                // Everything from the first ';' onward is dropped, even inside a value, so "A=1;x"
                // becomes "A=1".
                var commentIndex = line.IndexOf(CommetChar);
                if (commentIndex != -1)
                {
                    line = line.Substring(0, commentIndex);
                }

                // 去除行前行后空格
                line = line.Trim();

                // 处理
                if (line != String.Empty)
                {
                    // A header needs both brackets after trimming: "[Rules]" opens section
                    // "RULES", while "[Rules" falls through and, having no '=', is ignored.
                    if (line.StartsWith(SegmentL) & line.EndsWith(SegmentR))
                    {
                        var seg = new KeyValuePair<string, List<KeyValuePair<string, string>>>(
                            line.Substring(1, line.Length - 2).ToUpper(),
                            new List<KeyValuePair<string, string>>()
                        );
                        content.Add(seg);
                        // Later key/value lines attach to this most recent section until another
                        // header appears.
                        segIndex = content.Count - 1;
                    }
                    else
                    {
                        // Only the first two pieces are kept, so "A=1=2" gives key "A" and value
                        // "1"; a line without '=' yields one piece and is ignored.
                        var kv = line.Split(new char[] { Equal });
                        if (kv.Length > 1)
                        {
                            // A key/value line before any header finds content empty and throws
                            // ArgumentOutOfRangeException.
                            var oldseg = content[segIndex];
                            oldseg.Value.Add(new KeyValuePair<string, string>(kv[0].TrimEnd(), kv[1].TrimStart()));
                        }
                    }
                }
            }

            // 使用索引修改值而不是遍历，避免在遍历时修改值触发错误
            for (int i = 0; i < content.Count; i++)
            {
                content[i].Value.TrimExcess();
            }

            content.TrimExcess();

            sr.Close();

            BuildContent(content);
        }

        /// <summary>
        /// A missing file throws from FileStream; Read closes its reader, which closes this stream
        /// before the using block disposes it again.
        /// </summary>
        public IniFile(string file)
            : base()
        {
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Read(fs);
            }
        }

        /// <summary>
        /// Converts the ordered list into dictionary entries, resolving repeated keys within a
        /// section and repeated sections.
        /// </summary>
        private void BuildContent(List<KeyValuePair<string, List<KeyValuePair<string, string>>>> content)
        {
            for (int i = 0; i < content.Count; i++)
            {
                var sec = content[i];
                var secsize = sec.Value.Count;
                var dic = new Dictionary<string, string>(secsize);
                for (int j = 0; j < secsize; j++)
                {
                    var key = content[i].Value[j].Key;
                    var val = content[i].Value[j].Value;
                    // 解决有重复项的情况 二交王未来之战minimod
                    try
                    {
                        // Dictionary.Add throws ArgumentException on a repeated key, which the
                        // catch below handles as a duplicate.
                        dic.Add(key, val);
                    }
                    catch (ArgumentException)
                    {
                        // The first value wins unless it is empty: "A=" then "A=5" leaves "5", but
                        // "A=3" then "A=5" leaves "3".
                        if (String.IsNullOrEmpty(dic[key]))
                        {
                            // 有时会有重复项，但前者为空，后者有值，则写入后者
                            // 添加的必须是内容为空的 否则有些合成的mod就用不了 如[Powerups]
                            dic[key] = val;
                        }
                    }
                }
                var sec_k = content[i].Key;
                try
                {
                    // Add throws when the section already exists; the repeat's keys are then
                    // merged into the earlier map, and a key already there keeps its earlier
                    // value.
                    Add(sec_k, dic);
                }
                catch (ArgumentException)
                {
                    // 已有键id的情况 就追加到原来的entry里面
                    var oldIni = this[sec_k];
                    foreach (var keyVal in dic)
                    {
                        try
                        {
                            oldIni.Add(keyVal.Key, keyVal.Value);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the base indexer and uppercases the name, so "rules" finds the stored "RULES"; a
        /// missing section throws KeyNotFoundException. Code holding this object as a plain
        /// Dictionary still reaches the base indexer, which is case-sensitive.
        /// </summary>
        public new Dictionary<string, string> this[string section]
        {
            get
            {
                Dictionary<string, string> result;
                if (TryGetValue(section.ToUpper(), out result))
                {
                    return result;
                }
                throw new KeyNotFoundException();
            }
        }

        /// <summary>
        /// Section lookup works as above, but a missing key inside an existing section returns null
        /// instead of throwing.
        /// </summary>
        public string this[string section, string key]
        {
            get
            {
                Dictionary<string, string> result;
                if (TryGetValue(section.ToUpper(), out result))
                {
                    string result2;
                    if (!result.TryGetValue(key, out result2))
                    {
                        return null;
                    }
                    return result2;
                }
                throw new KeyNotFoundException();
            }
        }

        /// <summary>
        /// Expects "R,G,B,A", with alpha passed first to FromArgb: "255,0,0,128" becomes red with
        /// alpha 128. True only means the key exists; too few parts, non-numbers or parts outside
        /// 0–255 still throw.
        /// </summary>
        public static bool TryGetColorRGBA(Dictionary<string, string> sect, string key, out Color clr)
        {
            string result;
            if (sect.TryGetValue(key, out result))
            {
                string[] clrs = result.Split(ValueSeprater);
                clr = Color.FromArgb(int.Parse(clrs[3]),
                    int.Parse(clrs[0]), int.Parse(clrs[1]), int.Parse(clrs[2]));
                return true;
            }
            // An absent key leaves clr as the default Color value.
            clr = new Color();
            return false;
        }

        public static Color GetColorRGBA(Dictionary<string, string> sect, string key, Color def)
        {
            string result;
            if (sect.TryGetValue(key, out result))
            {
                string[] clrs = result.Split(ValueSeprater);
                return Color.FromArgb(int.Parse(clrs[3]),
                    int.Parse(clrs[0]), int.Parse(clrs[1]), int.Parse(clrs[2]));
            }
            return def;
        }

        /// <summary>
        /// Unlike the overloads above, a missing key throws KeyNotFoundException from the section's
        /// indexer.
        /// </summary>
        public static Color GetColorRGBA(Dictionary<string, string> sect, string key)
        {
            string result = sect[key];
            string[] clrs = result.Split(ValueSeprater);
            return Color.FromArgb(int.Parse(clrs[3]),
                int.Parse(clrs[0]), int.Parse(clrs[1]), int.Parse(clrs[2]));
        }

        /// <summary>
        /// Accepts YES, NO, TRUE or FALSE in any case. Anything else is parsed as an integer, where
        /// any non-zero value such as "2" means true and "maybe" throws FormatException.
        /// </summary>
        public static bool TryGetBool(Dictionary<string, string> sect, string key, out bool res)
        {
            string result;
            if (sect.TryGetValue(key, out result))
            {
                result = result.ToUpper();
                if (result == "YES") res = true;
                else if (result == "NO") res = false;
                else if (result == "TRUE") res = true;
                else if (result == "FALSE") res = false;
                else res = int.Parse(result) != 0;
                return true;
            }
            res = false;
            return false;
        }

        /// <summary>
        /// Same rules as TryGetBool, but a missing key throws.
        /// </summary>
        public static bool GetBool(Dictionary<string, string> sect, string key)
        {
            string result = sect[key];
            result = result.ToUpper();
            if (result == "YES") return true;
            else if (result == "NO") return false;
            else if (result == "TRUE") return true;
            else if (result == "FALSE") return false;
            else return int.Parse(result) != 0;
        }

        /// <summary>
        /// Same rules again, returning def only when the key is absent.
        /// </summary>
        public static bool GetBool(Dictionary<string, string> sect, string key, bool def)
        {
            string result;
            if (sect.TryGetValue(key, out result))
            {
                result = result.ToUpper();
                if (result == "YES") return true;
                else if (result == "NO") return false;
                else if (result == "TRUE") return true;
                else if (result == "FALSE") return false;
                else return int.Parse(result) != 0;
            }
            return def;
        }

        /// <summary>
        /// float.Parse follows the current culture, so "1.5" may not parse where ',' is the decimal
        /// separator.
        /// </summary>
        public static float GetFloat(Dictionary<string, string> sect, string key, float def)
        {
            string result;
            if (sect.TryGetValue(key, out result))
            {
                return float.Parse(result);
            }
            return def;
        }

        /// <summary>
        /// Each comma-separated piece is parsed on its own. "1.5, 2" gives two elements because
        /// surrounding whitespace is allowed, while an empty piece as in "1,,2" throws.
        /// </summary>
        public static float[] GetFloatArray(Dictionary<string, string> sect, string key)
        {
            string result = sect[key];
            string[] ns = result.Split(ValueSeprater);
            var l = ns.Length;
            var res = new float[l];
            for (int i = 0; i < l; i++)
            {
                res[i] = float.Parse(ns[i]);
            }
            return res;
        }

        public static float[] GetFloatArray(Dictionary<string, string> sect, string key, float[] def)
        {
            string result;
            if (sect.TryGetValue(key, out result))
            {
                string[] ns = result.Split(ValueSeprater);
                var l = ns.Length;
                var res = new float[l];
                for (int i = 0; i < l; i++)
                {
                    res[i] = float.Parse(ns[i]);
                }
                return res;
            }
            return def;
        }

        /// <summary>
        /// def covers only an absent key; a present but non-numeric value throws FormatException.
        /// </summary>
        public static int GetInt(Dictionary<string, string> sect, string key, int def)
        {
            string result;
            if (sect.TryGetValue(key, out result))
            {
                return int.Parse(result);
            }
            return def;
        }

        /// <summary>
        /// Like GetFloatArray but with int.Parse, so "10, 20" yields {10, 20}, and a missing key
        /// throws.
        /// </summary>
        public static int[] GetIntArray(Dictionary<string, string> sect, string key)
        {
            string result = sect[key];
            string[] ns = result.Split(ValueSeprater);
            var l = ns.Length;
            var res = new int[l];
            for (int i = 0; i < l; i++)
            {
                res[i] = int.Parse(ns[i]);
            }
            return res;
        }

        public static int[] GetIntArray(Dictionary<string, string> sect, string key, int[] def)
        {
            string result;
            if (sect.TryGetValue(key, out result))
            {
                string[] ns = result.Split(ValueSeprater);
                var l = ns.Length;
                var res = new int[l];
                for (int i = 0; i < l; i++)
                {
                    res[i] = int.Parse(ns[i]);
                }
                return res;
            }
            return def;
        }

        /// <summary>
        /// Requires exactly two parts, width then height: "640,480" gives 640×480, while "640" or
        /// "1,2,3" throws a plain Exception.
        /// </summary>
        public static Size GetSize(Dictionary<string, string> sect, string key)
        {
            string result = sect[key];
            string[] ns = result.Split(ValueSeprater);
            var l = ns.Length;
            if (l == 2)
            {
                int[] wh = new int[l];
                for (int i = 0; i < l; i++)
                {
                    wh[i] = int.Parse(ns[i]);
                }

                return new Size(wh[0], wh[1]);
            }
            throw new Exception();
        }

        /// <summary>
        /// def is used only when the key is absent; a present value with the wrong part count still
        /// throws.
        /// </summary>
        public static Size GetSize(Dictionary<string, string> sect, string key, Size def)
        {
            string result;
            if (sect.TryGetValue(key, out result))
            {
                string[] ns = result.Split(ValueSeprater);
                var l = ns.Length;
                if (l == 2)
                {
                    int[] wh = new int[l];
                    for (int i = 0; i < l; i++)
                    {
                        wh[i] = int.Parse(ns[i]);
                    }

                    return new Size(wh[0], wh[1]);
                }
                throw new Exception();
            }
            return def;
        }

        /// <summary>
        /// Same two-part rule as GetSize, read as X then Y.
        /// </summary>
        public static Point GetPoint(Dictionary<string, string> sect, string key)
        {
            string result = sect[key];
            string[] ns = result.Split(ValueSeprater);
            var l = ns.Length;
            if (l == 2)
            {
                int[] wh = new int[l];
                for (int i = 0; i < l; i++)
                {
                    wh[i] = int.Parse(ns[i]);
                }

                return new Point(wh[0], wh[1]);
            }
            throw new Exception();
        }

        public static Point GetPoint(Dictionary<string, string> sect, string key, Point def)
        {
            string result;
            if (sect.TryGetValue(key, out result))
            {
                string[] ns = result.Split(ValueSeprater);
                var l = ns.Length;
                if (l == 2)
                {
                    int[] wh = new int[l];
                    for (int i = 0; i < l; i++)
                    {
                        wh[i] = int.Parse(ns[i]);
                    }

                    return new Point(wh[0], wh[1]);
                }
                throw new Exception();
            }
            return def;
        }
    }
}
