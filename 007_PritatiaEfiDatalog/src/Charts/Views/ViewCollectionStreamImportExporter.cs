/*
 * Writes a chart view collection, its views and channels, and its channel preferences to a binary
 * stream, and reads that layout back into new database rows. Export gets the views from the view
 * service and all preference rows from the preference source. It then writes a header, the
 * collection fields, each view with its channel list, and a preference section whose entry count
 * is patched in after the section is written. Import reads in the same order, saving the
 * collection first so its new Id can key the views and preferences that follow. The stream must be
 * at the header on import and seekable on export.
 */
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.IO;
using Pritatia.Efi.Sdk;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace Pritatia.Efi.Datalog.Charts.Views
{
    public class ViewCollectionStreamImportExporter
    {
        public const byte BinaryFormatVersion = 1;
        /// <summary>
        /// Import and Export both use this stream; it is not disposed here.
        /// </summary>
        Stream targetStream;
        public ViewCollectionStreamImportExporter(Stream input)
        {
            targetStream = input;
        }
        public ViewCollectionStreamImportExporter(Stream targetStream, Encoding encoding)
        {
            this.targetStream = targetStream;
        }
        public ChartViewCollection Import(IViewManagementService managementService, IPreferenceService prefService)
        {
            var reader = new CoreTypeReader(targetStream, PlatformTarget.None);

            // The header bytes are read and skipped without being checked.
            reader.ReadByte(); //format
            reader.ReadByte(); //version
            reader.ReadUInt16(); //zero fill

            //Import Collection
            var col = new ChartViewCollection
            {
                ChassisId = new PritatiaUUID(reader.ReadBytes(PritatiaUUID.UUIDByteCount)),
                PathFlags = reader.ReadPathFlags(),
                Created = reader.ReadInt64(),
                Modified = reader.ReadInt64()
            };

            StringIds _;
            col.Name = reader.ReadPritatiaString(out _);
            col.Path = reader.ReadPritatiaString(out _);
            // This save must give the collection its Id, since every view and preference below
            // uses col.Id.Value.
            managementService.Save(col);

            // The view count is a single byte, so at most 255 views fit.
            byte views = reader.ReadByte();
            for (int i = 0; i < views; i++)
            {
                // Views take their positions from stream order; Group and then Visibility are read
                // in the order Export writes them.
                var view = new ChartView(col.Id.Value)
                {
                    Position = i,
                    Group = reader.ReadByte(),
                    Visibility = reader.ReadByte()
                };
                // The channel count comes before the view name, as Export writes it.
                int channels = reader.ReadByte();
                view.Name = reader.ReadPritatiaString(out _);
                for (int j = 0; j < channels; j++)
                {
                    // Each channel is stored as an id, an instance uuid and a product, and takes
                    // its list order from its place in the stream.
                    var chart = new ChartViewChannel(reader.ReadUInt32(), view)
                    {
                        ProductInstanceId = reader.ReadUUID(),
                        Product = reader.ReadProduct(),
                        Order = j
                    };
                    view.Channels.Add(chart);
                }
                managementService.Save(view);
            }

            //Import Channel Preferences
            var prefs = prefService.GetCollectionService(col);

            // The preference section holds a 16-bit count of channel entries, each a common block
            // followed by one or more indexed blocks.
            short prefsLength = reader.ReadInt16();
            for (int i = 0; i < prefsLength; i++)
            {
                var id = reader.ReadUInt32();
                var productId = reader.ReadUUID();
                // The product is rebuilt without a uuid, and the instance uuid is set on each
                // object through ProductInstanceId.
                var productIdentifier = new PritatiaProductIdentifier(reader.ReadProduct(), 0);

                var common = new CommonChannelPreferences(col.Id.Value, productIdentifier, id, null) { ProductInstanceId = productId };

                // Bit 0 is axis visible, bit 1 a right-hand axis and bit 2 auto scale; e.g. 0b101
                // means visible, left and auto-scaled.
                byte visAxisAutoScale = reader.ReadByte();
                // The number of indexed blocks that follow for this channel.
                byte indexes = reader.ReadByte();

                common.Min = ReadLimit(reader);
                common.Max = ReadLimit(reader);
                common.Format = reader.ReadPritatiaString(out _);
                common.Units = reader.ReadPritatiaString(out _);

                common.AxisVisible = (visAxisAutoScale & 0b1) == 0b1;
                common.AxisOrientation = (visAxisAutoScale & 0b10) == 0b10 ? AxisOrientation.Right : AxisOrientation.Left;
                common.AutoScale = (visAxisAutoScale & 0b100) == 0b100;

                for (int j = 0; j < indexes; j++)
                {
                    // The colour bytes come before the datalog index, in the layout Export writes.
                    byte alpha = reader.ReadByte();
                    byte red = reader.ReadByte();
                    byte green = reader.ReadByte();
                    byte blue = reader.ReadByte();
                    var pref = new ChannelPreferences(col.Id.Value, productIdentifier, id, reader.ReadByte(), null) { ProductInstanceId = productId };

                    byte smooth = reader.ReadByte();
                    // 0xFF marks a missing smoothing value, so Smoothing stays unset.
                    if (smooth != 0xFF)
                    {
                        pref.Smoothing = smooth;
                    }

                    //visibility, color (nullflag), weight (0xF)
                    byte packed = reader.ReadByte();
                    // Bit 0 is visibility, bit 1 is set when there is no stored colour, and the
                    // high nibble is the weight, with 0xF meaning none; e.g. 0x31 gives visible,
                    // colour present, weight 3.
                    pref.Visible = (packed & 0b1) == 0b1;

                    //Read color
                    if ((packed & 0b10) != 0b10)
                    {
                        pref.Color = Color.FromArgb(alpha, red, green, blue);
                    }

                    //Weight
                    packed >>= 4;
                    if ((packed & 0xF) != 0xF)
                    {
                        pref.Weight = (packed & 0xF);
                    }

                    //style, LineStyle (0x7), PointStyle(0x7) | 0xF << 4
                    packed = reader.ReadByte();
                    // The low nibble is the line style and the high nibble the point style, each
                    // 0xF when unset; only the low three bits become the enum value.
                    if ((packed & 0xF) != 0xF)
                    {
                        pref.LineStyle = (Charts.ChartLineStyle)(packed & 0x7);
                    }
                    packed >>= 4;
                    if ((packed & 0xF) != 0xF)
                    {
                        pref.PointStyle = (Charts.DataPointStyle)(packed & 0x7);
                    }

                    pref.Label = reader.ReadPritatiaString(out _);
                    // The common block is passed with each indexed one, and Save decides from its
                    // Exists and Dirty state whether to write it again.
                    prefs.Save(common, pref);
                }
            }
            return col;
        }

        /// <summary>
        /// NaN is the stream's marker for no limit; Export writes it for a null Min or Max.
        /// </summary>
        private double? ReadLimit(BinaryReader reader)
        {
            double val = reader.ReadDouble();
            if (double.IsNaN(val))
            {
                return null;
            }
            else
            {
                return val;
            }
        }

        public void Export(ChartViewCollection col, IViewManagementService managementService, ICollectionPreferences preferences)
        {
            var writer = new CoreTypeWriter(targetStream, PlatformTarget.None);

            writer.WriteByte(BinaryFormatVersion); //format
            writer.WriteByte(BinaryFormatVersion); //version
            writer.Zeros(2);

            writer.Write(col.ChassisId.ToByteArray()); //UUID will always be present, even if empty
            writer.Write(col.PathFlags);
            writer.Write(col.Created);
            writer.Write(col.Modified);

            // Strings go through a separate writer on the same base stream and are flushed before
            // the next binary write, so the bytes stay in order.
            StringStreamWriter sw = new StringStreamWriter(writer.BaseStream, Encoding.UTF8);

            sw.Write(StringIds.Name, col.Name);
            sw.Write(StringIds.Path, col.Path);
            sw.Flush();

            var views = managementService.GetViews(col);
            // The count is cast to a byte, matching the single-byte read in Import.
            writer.Write((Byte)views.Length);

            foreach (var view in views)
            {
                writer.WriteByte(view.Group);
                writer.WriteByte(view.Visibility);
                writer.WriteByte(view.Channels.Count);

                StringStreamWriter viewWriter = new StringStreamWriter(writer.BaseStream, Encoding.UTF8);
                viewWriter.Write(StringIds.Name, view.Name);
                viewWriter.Flush();

                foreach (var chart in view.Channels)
                {
                    writer.Write(chart.Id);
                    writer.Write(chart.ProductInstanceId);
                    writer.Write(chart.Product);
                }
            }

            // Every row of the collection, one per channel and datalog index; the look-ahead below
            // merges consecutive rows that share a channel id into one entry.
            var prefs = preferences.All();
            writer.Flush();
            // Records where the count placeholder goes, after flushing so the position includes
            // every byte written so far.
            long currentPosition = writer.BaseStream.Position;

            //Yes, this adds bytes to the stream in the middle of things. We have to escape back to the length long's position after
            //All is done.
            writer.Write((short)prefs.Length);
            // Counts the channel entries actually written, which can be fewer than prefs.Length
            // when rows are merged.
            ushort count = 0;
            for (int i = 0; i < prefs.Length; i++)
            {
                var chpref = prefs[i];
                int indexes = 0;
                count++;
                // Counts the following rows that share this channel id and have an index above
                // zero; a result of zero is raised to one below, so at least one indexed block is
                // written.
                for(; i + indexes + 1 < prefs.Length; indexes++)
                {
                    var index = i + indexes + 1;
                    if (prefs[index].Index > 0 && prefs[index].Id == chpref.Id)
                    {
                        continue;
                    }
                    break;
                }
                if (indexes == 0)
                {
                    indexes = 1;
                }

                // The entry header is the channel id, the instance uuid bytes and the product,
                // which Import reads back in that order.
                writer.Write(chpref.Id);
                writer.Write(chpref.ProductInstanceId.ToByteArray());
                writer.Write(chpref.Product);

                //write common
                var packed = (Byte)0;
                if (chpref.AxisVisible ?? false)
                {
                    packed |= 0b1;
                }
                if (chpref.AxisVisible ?? false)
                {
                    packed |= 0b1;
                }

                // Bit 1 is set for a right-hand axis, and Import maps a clear bit to Left.
                if (chpref.AxisOrientation == AxisOrientation.Right)
                {
                    packed |= 0b00000010;
                }

                if (chpref.AutoScale ?? false)
                {
                    packed |= 0b000000100;
                }

                writer.WriteByte(packed);
                writer.WriteByte(indexes);

                // Null limits are written as NaN, which ReadLimit turns back into null.
                writer.Write(chpref.Min ?? Double.NaN);
                writer.Write(chpref.Max ?? Double.NaN);
                writer.Write(chpref.Format, StringIds.ChannelDataFormat);
                writer.Write(chpref.Units, StringIds.Units);
                do
                {
                    //xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx | xxxxxxxx xxxxxxxx
                    //alpha, red, green, blue | dlog index, PlotSmoothing(0xFF as null)

                    var color = chpref.Color ?? Colors.Red;

                    // A null colour is written as red bytes, and the no-colour bit in the next
                    // byte tells Import to ignore them.
                    writer.Write((Byte)color.A);
                    writer.Write((Byte)color.R);
                    writer.Write((Byte)color.G);
                    writer.Write((Byte)color.B);
                    writer.WriteByte(chpref.Index);
                    // 0xFF stands for no smoothing, matching the check in Import.
                    writer.WriteByte(chpref.Smoothing ?? 0xFF);

                    //xxx xxxx        (0x7) (0xF << 4)    | Visibility, Width, NullColor
                    packed = 0;
                    if (chpref.Visible ?? false)
                    {
                        packed = 1;
                    }
                    if (null == chpref.Color)
                    {
                        packed |= 2;
                    }
                    // The weight goes in the high nibble, 0xF when unset; e.g. weight 3, visible
                    // and with a colour gives 1 + 0x30 = 0x31.
                    packed += (Byte)((((Byte)(chpref.Weight ?? 0xF)) << 4));
                    writer.WriteByte(packed);

                    //style, LineStyle (0x7), PointStyle(0x7) | 0xF << 4
                    packed = (Byte)((int?)chpref.LineStyle ?? 0xF);
                    // The point style goes in the high nibble above the line style in the low one,
                    // each 0xF when null; e.g. line style 2 and point style 1 give 0x12.
                    packed += (Byte)((((Byte)((int?)chpref.PointStyle ?? 0xF)) << 4));
                    writer.WriteByte(packed);

                    writer.Write(chpref.Label, StringIds.DisplayName);


                    // While blocks remain for this entry, moves to the next row of the same
                    // channel.
                    indexes--;
                    if (indexes > 0)
                    {
                        i++;
                        chpref = prefs[i];
                    }
                } while (indexes > 0);
            }
            writer.Flush();

            long endPosition = writer.BaseStream.Position;
            // Seeks back to the placeholder, overwrites it with the number of entries written,
            // then returns to the end so the stream is left after the data.
            writer.BaseStream.Seek(currentPosition, SeekOrigin.Begin);

            writer.Write(count);

            writer.Flush();
            writer.BaseStream.Seek(endPosition, SeekOrigin.Begin);
        }
    }
}
