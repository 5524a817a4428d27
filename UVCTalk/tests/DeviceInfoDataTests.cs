using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace UVCTalk.Tests
{
	public class DeviceInfoDataTests
	{
		[Fact]
		public void TryParseReadsEveryFieldAndACutBlockGivesFalse()
		{
			var block = new MemoryStream();
			var writer = new BinaryWriter(block);
			// A string is one byte counting UTF-16 chars including the terminator, followed by the
			// chars.
			Action<string> text = s => { writer.Write((byte)(s.Length + 1)); writer.Write(Encoding.Unicode.GetBytes(s + "\0")); };
			writer.Write((ushort)100);
			writer.Write(0x11223344u);
			writer.Write((ushort)7);
			text("Desc");
			writer.Write((ushort)2);
			// Five arrays, each a uint count and then ushorts. Array n holds n items from n*100,
			// so a field read in the wrong order shows up.
			for(ushort n = 1; n <= 5; n++)
			{
				writer.Write((uint)n);
				for(ushort i = 0; i < n; i++)
					writer.Write((ushort)(n * 100 + i));
			}
			text("Maker");
			text("CAM-100");
			// A zero count is an empty string with no terminator.
			writer.Write((byte)0);
			text("SN0042");

			DeviceInfoData info;
			Assert.True(DeviceInfoData.TryParse(block.ToArray(), out info));
			Assert.Equal(new object[] { (ushort)100, 0x11223344u, (ushort)7, "Desc", (ushort)2, "Maker", "CAM-100", string.Empty, "SN0042" },
				new object[] { info.StandardVersion, info.VendorExtensionID, info.VendorExtensionVersion, info.VendorExtensionDesc, info.FunctionalMode, info.Manufacturer, info.Model, info.DeviceVersion, info.SerialNumber });
			Assert.Equal(new ushort[] { 100 }, info.OperationsSupported);
			Assert.Equal(new ushort[] { 200, 201 }, info.EventsSupported);
			Assert.Equal(new ushort[] { 300, 301, 302 }, info.DevicePropertiesSupported);
			Assert.Equal(new ushort[] { 400, 401, 402, 403 }, info.CaptureFormats);
			Assert.Equal(new ushort[] { 500, 501, 502, 503, 504 }, info.ImageFormats);

			// Cut within every field, the strings and the arrays among them.
			for(var cut = 0; cut < block.Length; cut++)
				Assert.False(DeviceInfoData.TryParse(block.ToArray().Take(cut).ToArray(), out info));
		}
	}
}
