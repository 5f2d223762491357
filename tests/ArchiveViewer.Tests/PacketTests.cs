/*
 * Calls the program's packet parsers directly on single ArchiveFile packets, without opening a
 * file. The first test checks that every field survives a round trip through Data, Setting and
 * SetPoints. The second builds each failure case and checks the ParsePacketCode returned.
 */
using System;
using ArchiveViewer;
using Xunit;

namespace ArchiveViewer.Tests
{
    public class PacketTests
    {
        [Fact]
        public void GoodPacketsAreParsed()
        {
            byte[] data = ArchiveFile.Data(ArchiveFile.Start, new float[] { 12.5f, -3f }, new byte[] { 0, 3 }, new byte[] { 1, 0 });
            Main.PacketDataStruct packet;
            Assert.Equal((byte)ParsePacketCode.ParseOK, Main.ParseDataStruct(ref data, 0, out packet));
            // PacketLength is one less than the full packet, checksum included.
            Assert.Equal(data.Length - 1, packet.PacketLength);
            Assert.Equal(new DateTime(2026, 3, 1, 8, 0, 0), new DateTime(packet.Year, packet.Month, packet.Day, packet.Hour, packet.Minute, packet.Second));
            Assert.Equal(new float[] { 12.5f, -3f }, packet.Value);
            Assert.Equal(new byte[] { 0, 3 }, packet.Status);
            Assert.Equal(new byte[] { 1, 0 }, packet.SetPointFlag);

            data = ArchiveFile.Setting(new byte[] { 0, 9, 17 }, 2, 5);
            Main.PacketSettingStruct setting;
            Assert.Equal((byte)ParsePacketCode.ParseOK, Main.ParseSettingPacket(ref data, 0, out setting));
            Assert.Equal(ArchiveFile.Serial, setting.SerialNumber);
            Assert.Equal(5, setting.Interval);
            Assert.Equal(2, setting.StateFlag);
            // Multiplying a flag by its channel number yields that number only when the flag is 1.
            // ChannelEnabled is indexed by channel number, while ChannelParametrs follows packet
            // order, so its index 1 is channel 9.
            Assert.Equal(new byte[] { 1, 9, 17 }, new byte[] { setting.ChannelEnabled[0], (byte)(setting.ChannelEnabled[9] * 9), (byte)(setting.ChannelEnabled[17] * 17) });
            Assert.Equal(3, Array.FindAll(setting.ChannelEnabled, e => e == 1).Length);
            Assert.Equal("°C", setting.ChannelParametrs[1].ValueName);
            Assert.Equal(100f, setting.ChannelParametrs[2].Max);

            data = ArchiveFile.SetPoints(new byte[] { 4 });
            Main.PacketSetPointStruct setPoint;
            Assert.Equal((byte)ParsePacketCode.ParseOK, Main.ParseSetPointPacket(ref data, 0, out setPoint));
            Assert.Equal(new float[] { 20, 40, 60, 80 }, setPoint.SetPointValue[0]);
            // SetPointValue[0] belongs to the first listed channel, here channel 4. The 0x03
            // enable byte turns on its first two setpoints.
            Assert.Equal(new byte[] { 1, 1, 0, 0 }, setPoint.SetPointEnabled[0]);
        }

        [Fact]
        public void BadPacketsAreReported()
        {
            byte[] data = ArchiveFile.Data(ArchiveFile.Start, new float[] { 1f });
            // Flipping the last byte breaks only the checksum.
            data[data.Length - 1] ^= 0xFF;
            int length;
            Assert.Equal((byte)ParsePacketCode.PacketDataError, Main.ParseDataStruct(ref data, 0, out length));

            byte[] shortData = new byte[data.Length - 3];
            Array.Copy(data, shortData, shortData.Length);
            // A copy three bytes short gives a length error. Starting two bytes from its end gives
            // NewPacketEnd.
            Assert.Equal((byte)ParsePacketCode.PacketLengthError, Main.ParseDataStruct(ref shortData, 0, out length));
            Assert.Equal((byte)ParsePacketCode.NewPacketEnd, Main.ParseDataStruct(ref shortData, shortData.Length - 2, out length));

            byte[] setting = ArchiveFile.Setting(new byte[] { 0 }, 1);
            // A setting packet at the data parser's offset reports NewPacketStart.
            Assert.Equal((byte)ParsePacketCode.NewPacketStart, Main.ParseDataStruct(ref setting, 0, out length));

            byte[] empty = ArchiveFile.Setting(new byte[0], 1);
            Main.PacketSettingStruct settingStruct;
            // A setting packet listing no channels reports PacketEmpty.
            Assert.Equal((byte)ParsePacketCode.PacketEmpty, Main.ParseSettingPacket(ref empty, 0, out settingStruct));
        }
    }
}
