/*
 * Fills a temporary folder with a good and a broken INI file and a whole and a cut-short SHP file,
 * then checks the tree MainForm builds when it loads.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ModManager.Tests
{
    public class MainFormTests
    {
        static byte[] Shp()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            foreach (var v in new ushort[] { 0, 64, 48, 2 }) w.Write(v);
            for (ushort i = 0; i < 2; i++)
            {
                // Each 24-byte entry has four ushorts for x, y, cx and cy, then four ints. The
                // form shows the first int as the compression and the last as the offset.
                foreach (var v in new ushort[] { (ushort)(i + 1), 2, 30, 40 }) w.Write(v);
                foreach (var v in new[] { 3, 0, 0, 56 + 100 * i }) w.Write(v);
            }
            return ms.ToArray();
        }

        [Fact]
        public void ListsModFilesOfCurrentDirectory()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "rules.ini"), "[General]\nName=Test\n");
            File.WriteAllText(Path.Combine(dir, "broken.ini"), "A=1\n");
            File.WriteAllBytes(Path.Combine(dir, "unit.shp"), Shp());
            // Twenty bytes hold the 8-byte header but not the first entry, which ends at byte 32,
            // so ReadStruct throws.
            File.WriteAllBytes(Path.Combine(dir, "short.shp"), Shp().Take(20).ToArray());
            var old = Environment.CurrentDirectory;
            // MainForm_Load reads ".", so the folder becomes the current directory until finally
            // restores it.
            Environment.CurrentDirectory = dir;
            try
            {
                using (var form = new MainForm())
                {
                    form.Show();
                    // Show raises Load. Nodes are keyed by their first word because SHP node text
                    // gets a size suffix, short.shp included, since its header is read before the
                    // frame fails.
                    var nodes = form.Controls.OfType<TreeView>().Single().Nodes.Cast<TreeNode>().ToDictionary(n => n.Text.Split(' ')[0]);
                    Assert.Equal(4, nodes.Count);
                    Assert.Equal("GENERAL", nodes["rules.ini"].Nodes[0].Text);
                    Assert.Equal("Name = Test", nodes["rules.ini"].Nodes[0].Nodes[0].Text);
                    // The IniFile constructor throws before any section is added, so the only
                    // child node is the error message.
                    Assert.Single(nodes["broken.ini"].Nodes);
                    Assert.Contains("range", nodes["broken.ini"].Nodes[0].Text);

                    var shp = nodes["unit.shp"];
                    Assert.Equal("unit.shp (64x48, 2 frames)", shp.Text);
                    Assert.Equal("Frame 0: x=1 y=2 cx=30 cy=40 compression=3 offset=56", shp.Nodes[0].Text);
                    Assert.Equal("Frame 1: x=2 y=2 cx=30 cy=40 compression=3 offset=156", shp.Nodes[1].Text);
                    Assert.Equal(2, shp.Nodes.Count);
                    Assert.Equal(new EndOfStreamException().Message, nodes["short.shp"].Nodes[0].Text);
                }
            }
            finally
            {
                Environment.CurrentDirectory = old;
                Directory.Delete(dir, true);
            }
        }
    }
}
