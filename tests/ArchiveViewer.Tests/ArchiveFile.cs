/*
 * Builds recorder archive packets byte for byte and writes them to temporary files. Setting,
 * SetPoints and Data each lay out a body as a List<byte>, and WithCrc then appends the checksum
 * from the program's own Main.GetCRC. Packets always emits one setting packet, then one setpoint
 * packet, then one data packet per second. Data point i therefore sits at list index i + 2, which
 * other tests rely on when they replace or insert packets. Write concatenates packets with nothing
 * between them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ArchiveViewer;

namespace ArchiveViewer.Tests
{
    /// <summary>
    /// Builds recorder archive packets in the format that Main.Parse*Packet reads, with the program's own Main.GetCRC
    /// </summary>
    public static class ArchiveFile
    {
        public static readonly int Serial = 7654321;

        /// <summary>
        /// The checksum covers every byte of the body and goes at the end, so flipping a result's
        /// last byte breaks only the checksum.
        /// </summary>
        private static byte[] WithCrc(List<byte> body)
        {
            byte[] data = body.ToArray();
            body.AddRange(Main.GetCRC(ref data, 0, data.Length));
            return body.ToArray();
        }

        private static byte[] Mask(byte[] channels)
        {
            byte[] mask = new byte[3]; // channels 16-23, 8-15, 0-7
            foreach (byte channel in channels)
            {
                // The mask is stored high byte first: channel 0 sets bit 0 of mask[2], channel 9
                // bit 1 of mask[1], and channel 17 bit 1 of mask[0]. A channel of 24 or more
                // indexes below zero and throws.
                mask[2 - channel / 8] |= (byte)(1 << (channel % 8));
            }
            return mask;
        }

        /// <param name="state">1 - "Старт", 2 - "Стоп"</param>
        public static byte[] Setting(byte[] channels, byte state, byte interval = 1)
        {
            // The serial number goes most significant byte first: 7654321 is 0x0074CBB1, giving
            // 0x00, 0x74, 0xCB, 0xB1. The count byte and the mask come from the same array, so
            // they always agree.
            List<byte> body = new List<byte> { 0x81, 0x55, 0x10, 0xFF, (byte)(Serial >> 24), (byte)(Serial >> 16), (byte)(Serial >> 8), (byte)Serial, interval, (byte)channels.Length };
            body.AddRange(Mask(channels));
            body.Add(state);
            foreach (byte channel in channels)
            {
                // Each channel block is 23 bytes: one byte, two floats (the second read back as
                // Max), and six bytes the parser reads as the unit "°C".
                body.Add(8);
                body.AddRange(BitConverter.GetBytes(0f));
                body.AddRange(BitConverter.GetBytes(100f));
                body.AddRange(new byte[] { 0x7F, (byte)'C', 0x20, 0x20, 0x20, 0x20 });
            }
            return WithCrc(body);
        }

        /// <summary>
        /// Setpoints 20, 40, 60, 80; the first two enabled
        /// </summary>
        public static byte[] SetPoints(byte[] channels)
        {
            List<byte> body = new List<byte> { 0x81, 0x55, 0x44, 0xFF, (byte)channels.Length };
            body.AddRange(Mask(channels));
            foreach (byte channel in channels)
            {
                foreach (float limit in new float[] { 20, 40, 60, 80 })
                {
                    body.AddRange(BitConverter.GetBytes(limit));
                }
                // Bits 0 and 1 are set, which the parser reads as setpoints 1 and 2 enabled and
                // setpoints 3 and 4 disabled.
                body.Add(0x03);
            }
            return WithCrc(body);
        }

        public static byte[] Data(DateTime t, float[] values, byte[] status = null, byte[] setpoint = null)
        {
            // The year takes two bytes, high byte first. Each value then takes six bytes: status,
            // the float in BitConverter's byte order, and the setpoint flag. A null status or
            // setpoint array gives zeros, and a shorter array throws.
            List<byte> body = new List<byte> { 0x82, 0x55, 0x20, 0xFF, (byte)t.Day, (byte)t.Month, (byte)(t.Year >> 8), (byte)t.Year,
                (byte)t.Hour, (byte)t.Minute, (byte)t.Second, (byte)values.Length };
            for (int i = 0; i < values.Length; i++)
            {
                body.Add(status == null ? (byte)0 : status[i]);
                body.AddRange(BitConverter.GetBytes(values[i]));
                body.Add(setpoint == null ? (byte)0 : setpoint[i]);
            }
            return WithCrc(body);
        }

        public static readonly DateTime Start = new DateTime(2026, 3, 1, 8, 0, 0);

        /// <summary>
        /// Channels 1 and 3 (numbers 0 and 2), one point a second: channel 1 is i % 50, channel 3 is 100 - i % 50
        /// </summary>
        public static List<byte[]> Packets(int points)
        {
            byte[] channels = new byte[] { 0, 2 };
            List<byte[]> packets = new List<byte[]> { Setting(channels, 1), SetPoints(channels) };
            for (int i = 0; i < points; i++)
            {
                // At i = 49 the pair is 49 and 51; at i = 50 it drops back to 0 and 100.
                packets.Add(Data(Start.AddSeconds(i), new float[] { i % 50, 100 - i % 50 }));
            }
            return packets;
        }

        public static string Write(string name, IEnumerable<byte[]> packets)
        {
            string path = AppHost.TempFile(name);
            // The using block closes the stream before the path is returned, so the file is
            // complete when the program opens it.
            using (FileStream stream = File.Create(path))
            {
                foreach (byte[] packet in packets)
                {
                    stream.Write(packet, 0, packet.Length);
                }
            }
            return path;
        }
    }
}
