/*
 * Writes INI text to temporary files and checks how IniFile merges and looks up sections and keys,
 * that it rejects a key before any section, and how its static typed getters parse values and use
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Xunit;

namespace ModManager.Tests
{
    public class IniFileTests
    {
        static IniFile Load(string text)
        {
            // The file is deleted as soon as the constructor returns, so these tests pass only if
            // IniFile reads everything while it is constructed.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            try { return new IniFile(path); }
            finally { File.Delete(path); }
        }

        [Fact]
        public void ReadsAndMergesSectionsAndKeys()
        {
            // [General] and [GENERAL] merge into one section holding A, B and C, and [other] is
            // the second section. The empty A= gives way to the later A=5, but B keeps the first
            // non-empty value 1 with its "; note" removed.
            var ini = Load("; header\n[General]\nA=\nA=5\nB=1 ; note\nB=2\n\n[other]\nX=1\n[GENERAL]\nB=3\nC=4\n");
            Assert.Equal("5", ini["general", "A"]);
            Assert.Equal("1", ini["General"]["B"]);
            Assert.Equal("4", ini["GENERAL", "C"]);
            Assert.Equal(2, ini.Count);
            Assert.Equal(3, ini["general"].Count);
            // Key names match with case, so "a" finds nothing and gives null. A missing section
            // throws instead.
            Assert.Null(ini["general", "a"]);
            Assert.Throws<KeyNotFoundException>(() => ini["Missing", "A"]);
            Assert.Throws<KeyNotFoundException>(() => ini["Missing"]);
        }

        [Fact]
        public void KeyBeforeAnySectionThrows()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => Load("A=1\n[General]\n"));
        }

        [Fact]
        public void TypedGetters()
        {
            var s = Load("[S]\nClr=255,0,0,128\nYes=yes\nFalse=FALSE\nTwo=2\nBad=maybe\nN=7\nInts=1,2,3\nFloats=1, 2.5\n"
                + "Size=640,480\nPoint=3,4\nThree=1,2,3\n")["S"];
            // The four numbers are read as red, green, blue and alpha, so 128 is the first
            // argument to FromArgb.
            var clr = IniFile.GetColorRGBA(s, "Clr");
            Assert.Equal(Color.FromArgb(128, 255, 0, 0), clr);
            Color tried;
            Assert.True(IniFile.TryGetColorRGBA(s, "Clr", out tried));
            Assert.Equal(clr, tried);

            Assert.True(IniFile.GetBool(s, "Yes"));
            Assert.False(IniFile.GetBool(s, "False"));
            Assert.True(IniFile.GetBool(s, "Two"));
            Assert.Throws<FormatException>(() => IniFile.GetBool(s, "Bad"));
            Assert.Equal(7, IniFile.GetInt(s, "N", 0));

            Assert.Equal(new[] { 1, 2, 3 }, IniFile.GetIntArray(s, "Ints"));
            Assert.Equal(new[] { 1f, 2.5f }, IniFile.GetFloatArray(s, "Floats"));

            Assert.Equal(new Size(640, 480), IniFile.GetSize(s, "Size"));
            Assert.Equal(new Point(3, 4), IniFile.GetPoint(s, "Point"));
            // Assert.Throws requires exactly Exception, so three numbers where two are expected
            // must not throw a subclass.
            Assert.Throws<Exception>(() => IniFile.GetSize(s, "Three"));
            Assert.Throws<Exception>(() => IniFile.GetPoint(s, "Three", Point.Empty));
        }

        [Fact]
        public void DefaultsOnlyForMissingKey()
        {
            var s = Load("[S]\nBad=maybe\nN=x\n")["S"];
            Assert.Equal(Color.Red, IniFile.GetColorRGBA(s, "None", Color.Red));
            Assert.True(IniFile.GetBool(s, "None", true));
            Assert.Equal(9, IniFile.GetInt(s, "None", 9));
            Assert.Equal(new Size(1, 2), IniFile.GetSize(s, "None", new Size(1, 2)));
            bool b;
            Assert.False(IniFile.TryGetBool(s, "None", out b));

            // A malformed value still throws even when a default is given.
            Assert.Throws<FormatException>(() => IniFile.GetBool(s, "Bad", true));
            Assert.Throws<FormatException>(() => IniFile.GetInt(s, "N", 9));
            Assert.Throws<KeyNotFoundException>(() => IniFile.GetBool(s, "None"));
        }
    }
}
