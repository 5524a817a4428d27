/*
 * Decodes a device-information byte buffer into read-only properties. TryParse walks the buffer in
 * a fixed field order, using private helpers for fixed-size integers, length-prefixed 16-bit
 * arrays and length-prefixed UTF-16 strings. Each helper returns null when its bytes are missing
 * or too short. Only TryParse fills the properties, through their private setters. The array
 * properties hand out copies, so callers cannot alter the parsed data.
 */
using System;
using System.Linq;
using System.Text;

namespace UVCTalk
{
	public class DeviceInfoData
	{
		/// <summary>
		/// Backing arrays for the array properties below; they stay null until TryParse fills them.
		/// </summary>
		private UInt16[] operationsSupported;
		private UInt16[] eventsSupported;
		private UInt16[] devicePropertiesSupported;
		private UInt16[] captureFormats;
		private UInt16[] imageFormats;

		public UInt16 StandardVersion { get; private set; }
		public UInt32 VendorExtensionID { get; private set; }
		public UInt16 VendorExtensionVersion { get; private set; }
		public string VendorExtensionDesc { get; private set; }
		public UInt16 FunctionalMode { get; private set; }


		/// <summary>
		/// The getter returns a new clone on each call, so changing the returned array leaves this
		/// object unchanged.
		/// </summary>
		public UInt16[] OperationsSupported {
			get { return (UInt16[])operationsSupported.Clone(); }
			private set { operationsSupported = value; }
		}

		public UInt16[] EventsSupported {
			get { return (UInt16[])eventsSupported.Clone(); }
			private set { eventsSupported = value; }
		}

		public UInt16[] DevicePropertiesSupported {
			get { return (UInt16[])devicePropertiesSupported.Clone(); }
			private set { devicePropertiesSupported = value; }
		}

		public UInt16[] CaptureFormats {
			get { return (UInt16[])captureFormats.Clone(); }
			private set { captureFormats = value; }
		}

		public UInt16[] ImageFormats {
			get { return (UInt16[])imageFormats.Clone(); }
			private set { imageFormats = value; }
		}

		public string Manufacturer { get; private set; }
		public string Model { get; private set; }

		public string DeviceVersion { get; private set; }
		public string SerialNumber { get; private set; }

		/// <summary>
		/// Returns null unless exactly two bytes are given, which is how TryParse detects a field
		/// cut off by the end of the buffer.
		/// </summary>
		private static UInt16? ByteArrayToUInt16(byte[] bytes)
		{
			UInt16? ret = null;
			if(bytes == null || bytes.Length != sizeof(UInt16))
			{
				return ret;
			}

			ret = BitConverter.ToUInt16(bytes, 0);
			return ret;
		}

		private static UInt32? ByteArrayToUInt32(byte[] bytes)
		{
			UInt32? ret = null;
			if(bytes == null || bytes.Length != sizeof(UInt32))
			{
				return ret;
			}

			ret = BitConverter.ToUInt32(bytes, 0);
			return ret;
		}

		/// <summary>
		/// Reads a 32-bit element count followed by that many 16-bit values; for example, a count
		/// of 2 needs at least 4 + 2*2 = 8 bytes, or null is returned. Bytes past the array are
		/// ignored, so the caller can pass the whole rest of the buffer.
		/// </summary>
		private static UInt16[] ByteArrayToUInt16Array(byte[] bytes)
		{
			UInt16[] ret = null;
			if(bytes != null && 4 <= bytes.Length)
			{
				int count = (int)BitConverter.ToUInt32(bytes, 0);
				if(4 + count * 2 <= bytes.Length)
				{
					ret = new UInt16[count];
					for(int i = 0; i < count; i++)
					{
						ret[i] = BitConverter.ToUInt16(bytes, 4 + i * 2);
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Reads a one-byte character count followed by that many UTF-16 code units of two bytes
		/// each, so a count of 3 needs 1 + 3*2 = 7 bytes. A count of 0 gives an empty string, while
		/// a buffer that is too short gives null. Any terminating null characters are kept in the
		/// result.
		/// </summary>
		private static string ByteArrayToString(byte[] bytes)
		{
			string ret = null;
			if(bytes != null && 1 <= bytes.Length)
			{
				int count = bytes[0];
				if(0 < count && 1 + count * 2 <= bytes.Length)
				{
					ret = System.Text.Encoding.Unicode.GetString(bytes.Skip(1).Take(count * 2).ToArray());
				}
				else if(count == 0)
				{
					ret = string.Empty;
				}
			}

			return ret;
		}

		/// <summary>
		/// Reads fields in fixed order, with offset advancing by each field's encoded size. A
		/// failed field sets the result false but parsing continues, except that a string or array
		/// running past the buffer ends it, as no field after it can be found.
		/// </summary>
		public static bool TryParse(byte[] deviceInfoArray, out DeviceInfoData deviceInfoData)
		{
			bool ret = true;

			int offset = 0;

			deviceInfoData = new DeviceInfoData();

			UInt16? value16;
			UInt32? value32;

			if ((value16 = ByteArrayToUInt16(deviceInfoArray.Take(2).ToArray())) != null)
			{
				deviceInfoData.StandardVersion = value16.Value;
			}
			else
			{
				ret = false;
			}
			offset += 2;
			if((value32 = ByteArrayToUInt32(deviceInfoArray.Skip(offset).Take(4).ToArray())) != null)
			{
				deviceInfoData.VendorExtensionID = value32.Value;
			}
			else
			{
				ret = false;
			}
			offset += 4;
			if ((value16 = ByteArrayToUInt16(deviceInfoArray.Skip(offset).Take(2).ToArray())) != null)
			{
				deviceInfoData.VendorExtensionVersion = value16.Value;
			}
			else
			{
				ret = false;
			}
			offset += 2;

			if((deviceInfoData.VendorExtensionDesc = ByteArrayToString(deviceInfoArray.Skip(offset).ToArray())) == null)
			{
				return false;
			}
			// Length here still includes the null terminators, so it equals the count byte; for
			// example, count 3 advances offset by 3*2 + 1 = 7. Trimming must come after this step
			// or the offset would fall short.
			offset += deviceInfoData.VendorExtensionDesc.Length * 2 + 1;
			deviceInfoData.VendorExtensionDesc = deviceInfoData.VendorExtensionDesc.TrimEnd('\0');

			if ((value16 = ByteArrayToUInt16(deviceInfoArray.Skip(offset).Take(2).ToArray())) != null)
			{
				deviceInfoData.FunctionalMode = value16.Value;
			}
			else
			{
				ret = false;
			}
			offset += 2;

			if((deviceInfoData.OperationsSupported = ByteArrayToUInt16Array(deviceInfoArray.Skip(offset).ToArray())) == null)
			{
				return false;
			}
			// Skips the 4-byte count plus two bytes per element, so 10 elements advance the offset
			// by 4 + 20 = 24 bytes.
			offset += sizeof(UInt32) + deviceInfoData.OperationsSupported.Length * 2;

			if((deviceInfoData.EventsSupported = ByteArrayToUInt16Array(deviceInfoArray.Skip(offset).ToArray())) == null)
			{
				return false;
			}
			offset += sizeof(UInt32) + deviceInfoData.EventsSupported.Length * 2;

			if((deviceInfoData.DevicePropertiesSupported = ByteArrayToUInt16Array(deviceInfoArray.Skip(offset).ToArray())) == null)
			{
				return false;
			}
			offset += sizeof(UInt32) + deviceInfoData.DevicePropertiesSupported.Length * 2;

			if((deviceInfoData.CaptureFormats = ByteArrayToUInt16Array(deviceInfoArray.Skip(offset).ToArray())) == null)
			{
				return false;
			}
			offset += sizeof(UInt32) + deviceInfoData.CaptureFormats.Length * 2;

			if((deviceInfoData.ImageFormats = ByteArrayToUInt16Array(deviceInfoArray.Skip(offset).ToArray())) == null	)
			{
				return false;
			}
			offset += sizeof(UInt32) + deviceInfoData.ImageFormats.Length * 2;

			if((deviceInfoData.Manufacturer = ByteArrayToString(deviceInfoArray.Skip(offset).ToArray())) == null)
			{
				return false;
			}
			offset += deviceInfoData.Manufacturer.Length * 2 + 1;
			deviceInfoData.Manufacturer = deviceInfoData.Manufacturer.TrimEnd('\0');

			if((deviceInfoData.Model = ByteArrayToString(deviceInfoArray.Skip(offset).ToArray())) == null)
			{
				return false;
			}
			offset += deviceInfoData.Model.Length * 2 + 1;
			deviceInfoData.Model = deviceInfoData.Model.TrimEnd('\0');

			if((deviceInfoData.DeviceVersion = ByteArrayToString(deviceInfoArray.Skip(offset).ToArray())) == null)
			{
				return false;
			}
			offset += deviceInfoData.DeviceVersion.Length * 2 + 1;
			deviceInfoData.DeviceVersion = deviceInfoData.DeviceVersion.TrimEnd('\0');

			if((deviceInfoData.SerialNumber = ByteArrayToString(deviceInfoArray.Skip(offset).ToArray())) == null)
			{
				return false;
			}
			// The last string needs no offset update, since nothing is read after it.
			deviceInfoData.SerialNumber = deviceInfoData.SerialNumber.TrimEnd('\0');

			return ret;
		}
	}
}
