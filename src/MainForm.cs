using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ModManager
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the INI and SHP files of the current directory, which Program.Main makes the
        /// executable's folder. A file that cannot be read shows the error's message instead.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            foreach (var file in Directory.GetFiles(".", "*.ini"))
            {
                var node = treeView.Nodes.Add(Path.GetFileName(file));
                try
                {
                    foreach (var sec in new IniFile(file))
                    {
                        var secNode = node.Nodes.Add(sec.Key);
                        foreach (var kv in sec.Value)
                        {
                            secNode.Nodes.Add(kv.Key + " = " + kv.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    node.Nodes.Add(ex.Message);
                }
            }

            foreach (var file in Directory.GetFiles(".", "*.shp"))
            {
                var node = treeView.Nodes.Add(Path.GetFileName(file));
                try
                {
                    var bytes = File.ReadAllBytes(file);
                    var header = ReadStruct<ShpHeader>(bytes, 0);
                    node.Text += " (" + header.cx + "x" + header.cy + ", " + header.imgCount + " frames)";
                    // The frame table follows the 8-byte header, one 24-byte entry per frame.
                    for (int i = 0; i < header.imgCount; i++)
                    {
                        var unit = ReadStruct<ShpOffsetUnit>(bytes, 8 + i * 24);
                        node.Nodes.Add("Frame " + i + ": x=" + unit.x + " y=" + unit.y + " cx=" + unit.cx + " cy=" + unit.cy
                            + " compression=" + unit.compression + " offset=" + unit.offset);
                    }
                }
                catch (Exception ex)
                {
                    node.Nodes.Add(ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies the bytes at offset into a Pack = 1 struct; a file too short for it throws.
        /// </summary>
        private static T ReadStruct<T>(byte[] bytes, int offset) where T : struct
        {
            if (offset + Marshal.SizeOf(typeof(T)) > bytes.Length)
            {
                throw new EndOfStreamException();
            }
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
