/*
 * Provides a two-button window that unpacks and repacks BINDBMP containers. Decode checks the
 * 16-byte magic and reads one table entry from offset 24, or four entries for unitdata.bin. It
 * copies each compressed block out and expands it with BinBmpProcessor.Decode into .znd files.
 * Encode runs the reverse: it compresses one file, or the four unitdata.znd parts, with
 * BinBmpProcessor.Encode. It then writes a header of entries holding raw size, packed size and
 * data offset, followed by the packed blocks, to a .bin beside the input.
 */
namespace Kh3_decoder_kai2;

public class Form1 : Form
{
    private System.ComponentModel.IContainer components = null;

    public Form1()
    {
        InitializeComponent();
    }

    private void Form1_Load(object sender, EventArgs e)
    {

    }
    /// <summary>
    /// Unpacks the chosen container. A file whose first 16 bytes, with trailing NULs trimmed, do
    /// not start with BINDBMP is dropped without any message.
    /// </summary>
    private void button1_Click(object sender, EventArgs e)
    {
        using (OpenFileDialog openFileDialog = new OpenFileDialog())
        {
            openFileDialog.Filter = "すべてのファイル (*.*)|*.*";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                byte[] binFileData = File.ReadAllBytes(openFileDialog.FileName);
                // Only the exact file name unitdata.bin takes the four-entry layout; every other
                // name is read as a single-entry container.
                if (openFileDialog.SafeFileName == "unitdata.bin")
                {
                    string headerString = System.Text.Encoding.ASCII.GetString(binFileData, 0, 16).TrimEnd('\0');
                    if (!headerString.StartsWith("BINDBMP"))
                    {
                        return;
                    }

                    // Header entries are 16 bytes each from offset 20: a field Encode writes as
                    // zero and this code skips, then raw size, packed size and data offset. So
                    // entry k's sizes sit at 24+16k and 28+16k and its offset at 32+16k.
                    TableInfo table1;
                    table1.UncompressedSize = BitConverter.ToInt32(binFileData, 24);
                    table1.CompressedSize = BitConverter.ToInt32(binFileData, 28);
                    table1.Address = BitConverter.ToInt32(binFileData, 32);
                    // Copies exactly CompressedSize bytes starting at Address; an offset or size
                    // that reaches past the end of the file makes Array.Copy throw.
                    byte[] compressedData = new byte[table1.CompressedSize];
                    Array.Copy(binFileData, table1.Address, compressedData, 0, table1.CompressedSize);
                    byte[] decompressedData = BinBmpProcessor.Decode(compressedData, table1.UncompressedSize);
                    string pathToSave = openFileDialog.FileName;
                    // Parts go to .znd1 through .znd4 beside the input with no message and no
                    // exception handling, unlike the single-entry branch.
                    File.WriteAllBytes(Path.ChangeExtension(pathToSave, ".znd1"), decompressedData);

                    // Second entry, 16 bytes after the first, so its sizes are at 40 and 44 and
                    // its offset at 48.
                    TableInfo table2;
                    table2.UncompressedSize = BitConverter.ToInt32(binFileData, 40);
                    table2.CompressedSize = BitConverter.ToInt32(binFileData, 44);
                    table2.Address = BitConverter.ToInt32(binFileData, 48);
                    compressedData = new byte[table2.CompressedSize];
                    Array.Copy(binFileData, table2.Address, compressedData, 0, table2.CompressedSize);
                    decompressedData = BinBmpProcessor.Decode(compressedData, table2.UncompressedSize);
                    File.WriteAllBytes(Path.ChangeExtension(pathToSave, ".znd2"), decompressedData);


                    TableInfo table3;
                    table3.UncompressedSize = BitConverter.ToInt32(binFileData, 56);
                    table3.CompressedSize = BitConverter.ToInt32(binFileData, 60);
                    table3.Address = BitConverter.ToInt32(binFileData, 64);
                    compressedData = new byte[table3.CompressedSize];
                    Array.Copy(binFileData, table3.Address, compressedData, 0, table3.CompressedSize);
                    decompressedData = BinBmpProcessor.Decode(compressedData, table3.UncompressedSize);
                    File.WriteAllBytes(Path.ChangeExtension(pathToSave, ".znd3"), decompressedData);


                    // Fourth and last entry, whose end at offset 84 is where Encode places the
                    // first packed block.
                    TableInfo table4;
                    table4.UncompressedSize = BitConverter.ToInt32(binFileData, 72);
                    table4.CompressedSize = BitConverter.ToInt32(binFileData, 76);
                    table4.Address = BitConverter.ToInt32(binFileData, 80);
                    compressedData = new byte[table4.CompressedSize];
                    Array.Copy(binFileData, table4.Address, compressedData, 0, table4.CompressedSize);
                    decompressedData = BinBmpProcessor.Decode(compressedData, table4.UncompressedSize);
                    File.WriteAllBytes(Path.ChangeExtension(pathToSave, ".znd4"), decompressedData);
                }
                else
                {
                    string headerString = System.Text.Encoding.ASCII.GetString(binFileData, 0, 16).TrimEnd('\0');
                    if (!headerString.StartsWith("BINDBMP"))
                    {
                        return;
                    }

                    // Single-entry container: its one table entry sits at the same offsets as the
                    // first entry of the four-part layout.
                    TableInfo table;
                    table.UncompressedSize = BitConverter.ToInt32(binFileData, 24);
                    table.CompressedSize = BitConverter.ToInt32(binFileData, 28);
                    table.Address = BitConverter.ToInt32(binFileData, 32);
                    byte[] compressedData = new byte[table.CompressedSize];
                    Array.Copy(binFileData, table.Address, compressedData, 0, table.CompressedSize);
                    byte[] decompressedData = BinBmpProcessor.Decode(compressedData, table.UncompressedSize);
                    // Output keeps the input's folder and base name with extension .znd. Only
                    // IOException is caught and reported, so other failures propagate out of the
                    // handler.
                    string pathToSave = Path.ChangeExtension(openFileDialog.FileName, ".znd");
                    try
                    {
                        File.WriteAllBytes(pathToSave, decompressedData);
                        MessageBox.Show("ファイルを保存しました:\n" + pathToSave);
                    }
                    catch (IOException ex)
                    {
                        MessageBox.Show("保存中にエラーが発生しました: " + ex.Message);
                    }

                }

            }
        }
    }

    /// <summary>
    /// Packs files into a BINDBMP container. Selecting any of the four unitdata.znd parts repacks
    /// all four sibling files in the same folder; any other file is packed on its own.
    /// </summary>
    private void button2_Click(object sender, EventArgs e)
    {
        using (OpenFileDialog openFileDialog = new OpenFileDialog())
        {
            openFileDialog.Filter = "すべてのファイル (*.*)|*.*";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // ここで選択したファイルの処理を行います
                string filePath = openFileDialog.FileName;
                byte[] rawData = File.ReadAllBytes(filePath);
                // The first read is used only by the single-file branch. This branch reads each
                // part again by swapping the extension, so all four files must exist.
                if (openFileDialog.SafeFileName == "unitdata.znd1" || openFileDialog.SafeFileName == "unitdata.znd2" || openFileDialog.SafeFileName == "unitdata.znd3" || openFileDialog.SafeFileName == "unitdata.znd4")
                {
                    filePath = Path.ChangeExtension(filePath, ".znd1");
                    rawData = File.ReadAllBytes(filePath);
                    // Each raw length is kept before rawData is overwritten, since it becomes that
                    // entry's uncompressed size in the header.
                    int raw1Length = rawData.Length;
                    byte[] encode1File = BinBmpProcessor.Encode(rawData);
                    filePath = Path.ChangeExtension(filePath, ".znd2");
                    rawData = File.ReadAllBytes(filePath);
                    int raw2Length = rawData.Length;
                    byte[] encode2File = BinBmpProcessor.Encode(rawData);
                    filePath = Path.ChangeExtension(filePath, ".znd3");
                    rawData = File.ReadAllBytes(filePath);
                    int raw3Length = rawData.Length;
                    byte[] encode3File = BinBmpProcessor.Encode(rawData);
                    filePath = Path.ChangeExtension(filePath, ".znd4");
                    // rawData keeps the fourth part's bytes here, and its length becomes the
                    // fourth raw size in the header, so nothing may reuse rawData before that
                    // write.
                    rawData = File.ReadAllBytes(filePath);
                    byte[] encode4File = BinBmpProcessor.Encode(rawData);
                    byte[] outputData;

                    // Header written below: 16-byte magic, entry count at offset 16, then per
                    // entry a zero field, raw size, packed size and data offset. This is the same
                    // layout button1_Click reads back.
                    using (var ms = new MemoryStream())
                    using (var writer = new BinaryWriter(ms))
                    {
                        byte[] meta = new byte[16];
                        // The 15-character magic leaves the sixteenth byte zero, which the
                        // decoder's TrimEnd removes before its prefix check.
                        byte[] magicBytes = System.Text.Encoding.ASCII.GetBytes("BINDBMP Ver1.00");
                        Array.Copy(magicBytes, meta, Math.Min(magicBytes.Length, meta.Length));
                        writer.Write(meta);
                        // Entry count 4, followed by the first entry's zero field.
                        writer.Write(4);
                        writer.Write(0);
                        writer.Write(raw1Length);
                        writer.Write(encode1File.Length);//ここの配列は圧縮という名の暴力
                        // Data starts after 16 + 4 + 4 * 16 = 84 header bytes, so the first
                        // block's offset is 84.
                        writer.Write(84);
                        writer.Write(0);
                        writer.Write(raw2Length);
                        writer.Write(encode2File.Length);//ここの配列は圧縮という名の暴力
                        // Each later offset adds the packed lengths before it. With packed lengths
                        // 100, 200 and 300, the four offsets are 84, 184, 384 and 684.
                        writer.Write(84 + encode1File.Length);
                        writer.Write(0);
                        writer.Write(raw3Length);
                        writer.Write(encode3File.Length);//ここの配列は圧縮という名の暴力
                        writer.Write(84 + encode1File.Length + encode2File.Length);
                        writer.Write(0);
                        writer.Write(rawData.Length);
                        writer.Write(encode4File.Length);//ここの配列は圧縮という名の暴力
                        writer.Write(84 + encode1File.Length + encode2File.Length + encode3File.Length);
                        // Blocks are written back to back in part order, so each lands at the
                        // offset just recorded for it.
                        foreach (var item in encode1File)
                        {
                            writer.Write(item);
                        }
                        foreach (var item in encode2File)
                        {
                            writer.Write(item);
                        }
                        foreach (var item in encode3File)
                        {
                            writer.Write(item);
                        }
                        foreach (var item in encode4File)
                        {
                            writer.Write(item);
                        }
                        outputData = ms.ToArray();
                    }
                    // filePath now ends in .znd4, so swapping the extension gives unitdata.bin in
                    // the same folder, replacing any file already there.
                    File.WriteAllBytes(Path.ChangeExtension(filePath, ".bin"), outputData);
                }
                else
                {
                    //生データは2バイト解釈しない
                    byte[] encodeFile = BinBmpProcessor.Encode(rawData);
                    byte[] outputData;

                    using (var ms = new MemoryStream())
                    using (var writer = new BinaryWriter(ms))
                    {
                        byte[] meta = new byte[16];
                        byte[] magicBytes = System.Text.Encoding.ASCII.GetBytes("BINDBMP Ver1.00");
                        Array.Copy(magicBytes, meta, Math.Min(magicBytes.Length, meta.Length));
                        writer.Write(meta);
                        // Entry count 1 and the entry's zero field; the single entry then mirrors
                        // the first entry of the four-part layout.
                        writer.Write(1);
                        writer.Write(0);
                        writer.Write(rawData.Length);
                        writer.Write(encodeFile.Length);//ここの配列は圧縮という名の暴力
                        // Header is 16 + 4 + 16 = 36 bytes, so the packed block starts at offset
                        // 36.
                        writer.Write(36);
                        foreach (var item in encodeFile)
                        {
                            writer.Write(item);
                        }
                        outputData = ms.ToArray();
                    }

                    // Output name is the input's with extension .bin, so foo.znd becomes foo.bin
                    // next to it.
                    File.WriteAllBytes(Path.ChangeExtension(filePath, ".bin"), outputData);
                }


            }
        }
    }

    /// <summary>
    /// Releases the components container when present, then lets the base form free its own
    /// resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    private Button button1;
    private Button button2;
    /// <summary>
    /// Builds the two buttons and wires Decode to button1_Click and Encode to button2_Click.
    /// </summary>
    private void InitializeComponent()
    {
        button1 = new Button();
        button2 = new Button();
        SuspendLayout();
        // 
        // button1
        // 
        button1.Location = new Point(102, 124);
        button1.Name = "button1";
        button1.Size = new Size(256, 60);
        button1.TabIndex = 0;
        button1.Text = "Decode";
        button1.UseVisualStyleBackColor = true;
        button1.Click += button1_Click;
        // 
        // button2
        // 
        button2.Location = new Point(440, 124);
        button2.Name = "button2";
        button2.Size = new Size(273, 60);
        button2.TabIndex = 1;
        button2.Text = "Encode";
        button2.UseVisualStyleBackColor = true;
        button2.Click += button2_Click;
        // 
        // Form1
        // 
        AutoScaleDimensions = new SizeF(10F, 25F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(796, 231);
        Controls.Add(button2);
        Controls.Add(button1);
        Name = "Form1";
        Text = "Kh3Decoder_kai2";
        Load += Form1_Load;
        ResumeLayout(false);
    }
}
/// <summary>
/// Run-length codec: a run is stored as its byte twice followed by a count byte, and any other byte
/// is copied unchanged.
/// </summary>
public class BinBmpProcessor
{
    //でこーど
    //圧縮されいるなら、その値がおなじアドレスのから3バイト目の連続数目指し続ける。
    public static byte[] Decode(byte[] compressedData, int uncompressedSize)
    {
        using (MemoryStream output = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(output))
            {
                // Scans left to right. Whenever two equal bytes have a third byte after them, that
                // third byte is the repeat count, so 41 41 05 42 expands to five 41s then 42.
                int i = 0;
                while (i < compressedData.Length)
                {
                    // A pair too close to the end to have a count byte falls through to the
                    // literal path, one byte at a time.
                    if (i + 2 < compressedData.Length && compressedData[i] == compressedData[i + 1])
                    {
                        byte val = compressedData[i];
                        // A count of 0 emits nothing but still consumes all three bytes.
                        int len = compressedData[i + 2];
                        for (int j = 0; j < len; j++)
                        {
                            writer.Write(val);
                        }
                        i += 3;
                    }
                    else
                    {
                        writer.Write(compressedData[i]);
                        i += 1;
                    }
                }
                return output.ToArray();
            }
        }
    }
    //えんこーど
    public static byte[] Encode(byte[] rawData)
    {
        // Emits runs of two or more equal bytes as value, value, count, and single bytes as
        // literals. Output only shrinks for runs of four or more: a run of three keeps its length
        // and a run of two grows by one byte.
        using (MemoryStream output = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(output))
            {
                int i = 0;
                while (i < rawData.Length)
                {
                    if (i + 1 < rawData.Length && rawData[i] == rawData[i + 1])
                    {
                        byte val = rawData[i];
                        int len = 0;
                        // Counts bytes that are followed by another copy of val, stopping at 0xFC,
                        // so one token covers at most 0xFC + 1 = 253 bytes. For example, 300 equal
                        // bytes become a 253-byte token then a 47-byte token.
                        while (i + 1 < rawData.Length && rawData[i] == val && rawData[i + 1] == val && len < 0xFC)
                        {
                            len++; i++;
                        }
                        // Adds the run's last byte, which the loop stops before. For AAA the loop
                        // counts 2 and this makes 3, leaving i just past the run.
                        len++; i++;
                        // The doubled value tells Decode that the next byte is a count.
                        writer.Write(val);
                        writer.Write(val);
                        writer.Write((byte)len);
                    }
                    else
                    {
                        // A literal is written only when the next byte differs or the data ends,
                        // so a literal is never followed by an equal byte that Decode could read
                        // as a run marker.
                        writer.Write(rawData[i]);
                        i += 1;
                    }
                }
                return output.ToArray();
            }
        }
    }
}
