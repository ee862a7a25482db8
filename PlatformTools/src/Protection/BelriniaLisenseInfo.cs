/*
 * Reads a license from XML text into a type, per-device-type counts and three feature flags, and
 * writes the per-type counts back as XML. The text constructor first runs the parameterless one,
 * so Loaded starts false and the type starts as Demo. Any exception while parsing clears the
 * counts, resets the type to Demo and leaves Loaded false. GetCountDevice and ToString both read
 * the same count dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace PlatformTools.Protection
{
	/// <summary>
	/// Класс, описывающий структуру лицензии
	/// </summary>
	[Serializable]
	public class BelriniaLisenseInfo
	{
		private const string LicenseTypeAttribute = "LicenseType";
		private const string LicenseTypeUniversalString = "Universal";
		private const string DeviceCountAttribute = "UniversalDeviceCount";
		private const string TestAllLicensedAttribute = "TestAll";
		private const string LiteVersionLicensedAttribute = "LiteVersion";
		private const string IASKUELicensedAttribute = "IASKUE";

		/// <summary>
		/// Filled only while parsing a ByDeviceType license. Keys are device type bytes, so a type
		/// repeated in the XML throws on Add and ends in the catch block.
		/// </summary>
		private readonly Dictionary<byte, DeviceTypeCount> devscount = new Dictionary<byte, DeviceTypeCount>();
		private readonly BelriniaLicenseType type = BelriniaLicenseType.ByDeviceType;
		private readonly ushort universalDeviceCount;
		private readonly bool testAllLicensed;
		private readonly bool liteVersionLicensed;
		private readonly bool iaskueLicensed;
		/// <summary>
		/// Тип лицензии
		/// </summary>
		public BelriniaLicenseType Type { get { return type; } }
		/// <summary>
		/// Количество подлицензий типа лицензии Универсальная 
		/// </summary>
		public ushort UniversalDeviceCount { get { return universalDeviceCount; } }
		/// <summary>
		/// До настоящего времени не использовалась. Входила в первоначальную редакцию лицензии и сохранялась для совместимости. 
		/// Но не используется
		/// </summary>
		public bool TestAllLicensed { get { return testAllLicensed; } }
		/// <summary>
		/// При истечении срока действия, ТВХ предупреждает о том, что срок действия окончен
		/// </summary>
		public bool LiteVersionLicensed { get { return liteVersionLicensed; } }
		/// <summary>
		/// Функционал КУЭ, УСПД и сервера ИАСКУЭ
		/// </summary>
		public bool IASKUELicensed { get { return iaskueLicensed; } }
		/// <summary>
		/// True - Загружена, false - Незагружена (собственно ТВХ работает в демо - режиме)
		/// </summary>
		public bool Loaded { get; private set; }
		/// <summary>
		/// Конструктор класса BelriniaLisenseInfo
		/// </summary>
		/// <param name="licensText">Текст лицензии</param>
		public BelriniaLisenseInfo(string licensText)
			: this()
		{
			try
			{
				// With XmlResolver set to null, no external resources are resolved while the text
				// loads. Malformed text throws here.
				var xdoc = new XmlDocument { XmlResolver = null, InnerXml = licensText };
				var root = xdoc.DocumentElement;
				if (root != null)
				{
					// GetAttribute returns an empty string when the attribute is absent, which is
					// how a missing LicenseType is detected.
					string strType = root.GetAttribute(LicenseTypeAttribute);
					if (strType == "")		// Документ не содержит LicenseType
					{
						type = BelriniaLicenseType.ByDeviceType;
					}
					else
					{
						// Any other LicenseType value leaves the type at Demo, so no device list
						// is read. A missing UniversalDeviceCount attribute throws, and an
						// unparsable one leaves the count at 0.
						if (root.Attributes[LicenseTypeAttribute].Value == LicenseTypeUniversalString)
						{
							type = BelriniaLicenseType.Universal;
							ushort.TryParse(root.Attributes[DeviceCountAttribute].Value, out universalDeviceCount);
						}
					}

					// Expects the root's first child to hold one element per device type. A
					// missing attribute, or a value outside the byte or ushort range, throws.
					if (type == BelriniaLicenseType.ByDeviceType)
					{
						var devices = root.FirstChild;
						XmlNode child = devices.FirstChild;
						while (child != null)
						{
							var typeDid = byte.Parse(child.Attributes[SaveTagName.AtrDeviceType.ToString()].Value);
							var count = ushort.Parse(child.Attributes[SaveTagName.AtrDeviceCount.ToString()].Value);
							var devTypCount = new DeviceTypeCount(typeDid, count);
							devscount.Add(typeDid, devTypCount);

							child = child.NextSibling;
						}
					}

					testAllLicensed = false;
					string strTestAll = root.GetAttribute(TestAllLicensedAttribute);
					if (strTestAll != string.Empty)
					{
						bool.TryParse(strTestAll, out testAllLicensed);
					}
					liteVersionLicensed = false;
					string strLiteVersion = root.GetAttribute(LiteVersionLicensedAttribute);
					if (strLiteVersion != string.Empty)
					{
						bool.TryParse(strLiteVersion, out liteVersionLicensed);
					}
					// Unlike the other two flags, this one defaults to true when its attribute is
					// absent. A present but unparsable value such as "yes" gives false, because
					// bool.TryParse writes false on failure.
					iaskueLicensed = true;
					string stIASKUE = root.GetAttribute(IASKUELicensedAttribute);
					if (stIASKUE != string.Empty)
					{
						bool.TryParse(stIASKUE, out iaskueLicensed);
					}
				}

				// Set only after every step above succeeds, so any exception leaves Loaded false.
				Loaded = true;
			}
			catch
			{
				devscount.Clear();
				type = BelriniaLicenseType.Demo;
			}
		}
		/// <summary>
		/// Конструктор класса BelriniaLisenseInfo
		/// </summary>
		public BelriniaLisenseInfo()
		{
			Loaded = false;
			type = BelriniaLicenseType.Demo;
		}
		/// <summary>
		/// Возвращает количество устройств указанного типа
		/// </summary>
		/// <param name="typid">Тип устройства</param>
		/// <returns>Разрешённое количество</returns>
		public UInt16 GetCountDevice(byte typid)
		{
			try
			{
				// A type missing from the dictionary throws KeyNotFoundException, which is turned
				// into a count of 0.
				return devscount[typid].CountDevice;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Getr the license text
		/// </summary>
		/// <returns>Default license string</returns>
		public override string ToString()
		{
			// Writes no LicenseType or flag attributes, so parsing the result gives a ByDeviceType
			// license with TestAll and LiteVersion false and IASKUE true.
			var xdoc = new XmlDocument();
			XmlNode root = xdoc.CreateElement(SaveTagName.root.ToString());
			XmlNode devices = xdoc.CreateElement(SaveTagName.Devices.ToString());
			root.AppendChild(devices);
			xdoc.AppendChild(root);
			foreach (byte key in devscount.Keys)
			{
				XmlNode device = xdoc.CreateElement(SaveTagName.Device.ToString());
				XmlAttribute atrType = xdoc.CreateAttribute(SaveTagName.AtrDeviceType.ToString());
				XmlAttribute atrCount = xdoc.CreateAttribute(SaveTagName.AtrDeviceCount.ToString());
				atrType.Value = key.ToString();
				atrCount.Value = devscount[key].CountDevice.ToString();
				if (device.Attributes != null)
				{
					device.Attributes.Append(atrType);
					device.Attributes.Append(atrCount);
				}
				devices.AppendChild(device);
			}

			return xdoc.InnerXml;
		}

		/// <summary>
		/// Member names serve, through ToString, as the XML element and attribute names, so
		/// renaming a member changes the format that is read and written.
		/// </summary>
		private enum SaveTagName : int
		{
			root,
			Devices,
			Device,
			AtrDeviceType,
			AtrDeviceCount
		}
	}

	[Serializable]
	internal class DeviceTypeCount
	{
		public DeviceTypeCount(byte tdev, UInt16 coundev)
		{
			typedev = tdev;
			countdev = coundev;
		}
		public DeviceTypeCount(int typdev)
		{
			// The cast keeps only the low byte, so 300 becomes type 44.
			typedev = (byte)typdev;
			countdev = 0;
		}

		public byte TypeDev { get { return typedev; } }
		public UInt16 CountDevice { get { return countdev; } }
		public UInt16 IncCountDev(int inccount)
		{
			// The sum is clamped at UInt16.MaxValue. For example, 65000 plus 1000 gives 66000,
			// which is stored as 65535.
			var count = (UInt32)(CountDevice + inccount);
			if (count > UInt16.MaxValue)
			{
				countdev = UInt16.MaxValue;
			}
			else
			{
				countdev = (UInt16)count;
			}
			return countdev;
		}

		private byte typedev;
		private UInt16 countdev;
	}
}
