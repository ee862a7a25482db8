/*
 * Holds the numbers of device models that have a driver as public int constants, and turns a model
 * number back into the name of its constant. When the type loads, reflection collects every public
 * constant into a map from number to name. DevName looks a number up in that map and falls back to
 * the number itself, written in decimal. A new model needs only a new constant here, because the
 * map is built from the fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DeviceWork
{
    /// <summary>
    /// Device model numbers that have a driver, named after the driver class that
    /// DeviceTools.DeviceInitializer picks for them; a class that serves several models adds the
    /// model number in hex.
    /// </summary>
    public static class ModelDevice
    {
        /// <summary>
        /// Pulsar_1 to Pulsar_5 end in digits that read the same in decimal and in hex.
        /// </summary>
        public const int Pulsar_1 = 1;
        public const int Pulsar_2 = 2;
        public const int Pulsar_3 = 3;
        public const int Pulsar_4 = 4;
        public const int Pulsar_5 = 5;
        public const int DeviceCPPExtract_6 = 6;
        public const int DeviceCPPExtract_7 = 7;
        public const int DeviceCPPExtract_8 = 8;
        /// <summary>
        /// The suffix is the model number in hex: DeviceCPPExtract_A is 10, and DeviceCPPExtract_10
        /// is 16, not 10.
        /// </summary>
        public const int DeviceCPPExtract_A = 10;
        public const int DeviceCPPExtract_B = 11;
        public const int DeviceCPPExtract_D = 13;
        public const int DeviceCPPExtract_F = 15;
        public const int DeviceCPPExtract_10 = 16;
        /// <summary>
        /// Suffixes above 0xFF take three hex digits, so 0x12A here is 298.
        /// </summary>
        public const int DeviceCPPExtract_12A = 0x12A;
        public const int DeviceCPPExtract_12C = 0x12C;
        public const int DeviceCPPExtract_130 = 0x130;
        public const int DeviceCPPExtract_131 = 0x131;
        public const int DeviceCPPExtract_A3 = 0xA3;
        public const int DeviceCPPExtract_B9 = 0xB9;
        public const int DeviceCPPExtract_88 = 0x88;
        public const int DeviceCPPExtract_E6 = 0xE6;
        public const int DeviceCPPExtract_B8 = 0xB8;
        public const int DeviceCPPExtract_BC = 0xBC;
        public const int DeviceCPPExtract_BD = 0xBD;
        public const int PulsarM_C = 12;
        public const int PulsarM_E = 14;
        public const int PulsarM_62 = 0x62;
        public const int PulsarM_63 = 0x63;
        public const int PulsarM_64 = 0x64;
        public const int PulsarM_65 = 0x65;
        public const int PulsarM_66 = 0x66;
        public const int PulsarM_67 = 0x67;
        public const int PulsarM_72 = 0x72;
        public const int PulsarM_78 = 0x78;
        public const int PulsarM_84 = 0x84;
        public const int PulsarM_91 = 0x91;
        public const int PulsarM_94 = 0x94;
        public const int PulsarM_99 = 0x99;
        public const int PulsarM_9A = 0x9A;
        public const int PulsarM_A6 = 0xA6;
        public const int PulsarM_AB = 0xAB;
        public const int PulsarM_AC = 0xAC;
        public const int PulsarM_B3 = 0xB3;
        public const int PulsarM_B4 = 0xB4;
        public const int PulsarM_C0 = 0xC0;
        public const int PulsarM_C5 = 0xC5;
        public const int PulsarM_C6 = 0xC6;
        public const int PulsarM_CD = 0xCD;
        public const int PulsarM_E2 = 0xE2;
        public const int PulsarM_E3 = 0xE3;
        public const int PulsarM_FC = 0xFC;
        public const int PulsarM_104 = 0x104;
        public const int PulsarM_108 = 0x108;
        public const int PulsarM_10A = 0x10A;
        public const int PulsarM_10F = 0x10F;
        public const int PulsarM_110 = 0x110;
        public const int PulsarM_113 = 0x113;
        public const int PulsarM_117 = 0x117;
        public const int PulsarM_118 = 0x118;
        public const int PulsarM_121 = 0x121;
        public const int PulsarM_122 = 0x122;
        public const int PulsarM_127 = 0x127;
        public const int PulsarM_129 = 0x129;
        public const int PulsarM_12B = 0x12B;
        public const int PulsarM_134 = 0x134;
        public const int PulsarM_137 = 0x137;
        public const int PulsarM_139 = 0x139;
        public const int PulsarM_13D = 0x13D;
        public const int Gamma_23 = 0x23;
        public const int Gamma_AD = 0xAD;
        /// <summary>
        /// Pulsar256_M, VisT and the names after them carry no model number, so their value cannot
        /// be read from the name.
        /// </summary>
        public const int Pulsar256_M = 0x70;
        public const int VisT = 0x79;
        public const int Set561 = 9;
        public const int SE3 = 0x11;
        public const int ModemPulsar4K = 0xE4;
        public const int PulsarRadioUSB = 0xC4;
        public const int Pulsar_2_8_NS = 0xBB;
        public const int NarrowbandReceiver = 0x135;
        public const int NarrowbandTransmitter = 0x138;
        public const int Multical601 = 0x83;
        public const int Multical66 = 0x96;
        public const int DemoDevice = 0x9C;
        public const int BacNetDevice = 0x1C9;

        /// <summary>
        /// Only public static literals are read, which also leaves out this private map. Every such
        /// constant must be an int, or the cast throws. Every value must be unique, or ToDictionary
        /// throws on the repeated key. Either error surfaces as a TypeInitializationException the
        /// first time ModelDevice is used.
        /// </summary>
        private static readonly Dictionary<int, string> names = typeof(ModelDevice)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.IsLiteral)
            .ToDictionary(f => (int)f.GetRawConstantValue(), f => f.Name);

        /// <returns>The model's name, or its number when it has no driver.</returns>
        public static string DevName(int model)
        {
            string name;
            // TryGetValue avoids an exception for unknown models. DevName(0x12A) gives
            // "DeviceCPPExtract_12A". DevName(0x200) has no constant, so it gives "512", the
            // decimal text of the number.
            return names.TryGetValue(model, out name) ? name : model.ToString();
        }
    }
}
