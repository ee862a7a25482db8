/*
 * Builds the driver object for a numeric model code and prepares an RS232 line for it. The static
 * constructor registers the native DeviceCPPExtract assembly with NativeAssemlyResolver and then
 * constructs OSAL, so any first use of the class, including the empty Load, performs that setup
 * once. Init sets RTS and DTR, maps the model code to a driver class, and sends any unlisted code
 * to DeviceCPPExtract. When the connector is a SerialChirpStack, the driver is wrapped in
 * LoraWanWrapper, which takes a device EUI from each parameter name before forwarding current
 * reads.
 */
using System;




namespace DeviceTools
{
    using DeviceWork;
    using SerialObbelix;

    public static class DeviceInitializer
    {
        /// <summary>
        /// Models for which Init drives DTR low on an RS232 line; every other model gets DTR high.
        /// </summary>
        static int[] DISABLE_DTR = { 0xB1, 0x74 };
        /// <summary>
        /// Models for which Init raises RTS. Both arrays hold the same two codes, so those models
        /// end with RTS on and DTR off, and all others end with RTS off and DTR on.
        /// </summary>
        static int[] ENABLE_RTS = { 0xB1, 0x74 };

        /// <summary>
        /// The assembly must be registered before OSAL is constructed, so the resolver can map the
        /// DeviceCPPExtract assembly to a file when the runtime asks for it.
        /// </summary>
        static DeviceInitializer()
        {
            NativeAssemlyResolver.AddAssembly("DeviceCPPExtract");

            _OSAL_LazyLoad();
        }

        /// <summary>
        /// Kept in its own method so the OSAL type is first needed when this method runs, which is
        /// after AddAssembly has been called.
        /// </summary>
        static void _OSAL_LazyLoad()
        {
            new nDeviceCPPExtract.OSAL();
        }
        /// <summary>
        /// Has no body. A call only forces the static constructor to have run, which is how
        /// NativeMemoryInfo gets the native setup done before it touches OSAL.
        /// </summary>
        public static void Load()
        {
            
        }

        /// <summary>
        /// Returns a driver for Model, or null for 0x12. Iserial may be null: then line setup is
        /// skipped and the DeviceCPPExtract branches are given null.
        /// </summary>
        public static  DeviceBase Init(int Model, IConnectorSerial Iserial)
        {
            if (Iserial != null)
            {
                Object cfg = Iserial.GetConfig();
                if (cfg != null)
                {
                    // The exact type is compared, so a config class derived from RS232Info skips
                    // the line setup.
                    if (cfg.GetType() == typeof(RS232Info))
                    {
                        // Worked example: Model 0xB1 gives RTS true and DTR false, while Model 5
                        // gives RTS false and DTR true.
                        bool flag = false;
                        foreach (int m in ENABLE_RTS)
                        {
                            if (m == Model)
                            {
                                flag = true;
                                break;
                            }
                        }

                        Iserial.RTS = flag;

                        flag = true;

                        foreach (int m in DISABLE_DTR)
                        {
                            if (m == Model)
                            {
                                flag = false;
                                break;
                            }
                        }

                        Iserial.DTR = flag;
                    }
                }
            }
                        
            DeviceBase ret = null;
            // The default label sits inside the DeviceCPPExtract group, so any code not listed
            // anywhere, for example 0x200, gets DeviceCPPExtract with that same code. The codes
            // listed in that group act the same as default.
            switch (Model)
            {
                  case 1:
                  case 2:
                  case 3:
                  case 4:
                  case 5:
                    ret = new PulsarWork.Pulsar();
                    break;
                  case 6:
                  case 7:
                  case 8:
                  case 10:
                  case 11:
                  case 13:
                  case 15:
                  case 16:
                  case 0x12A:
                  case 0x12C:
                  case 0x130:
                  case 0x131:
                  default:
                    // The requested model code is passed unchanged here, whereas the grouped cases
                    // further down pass one fixed code for the whole group.
                    ret = new nDeviceCPPExtract.DeviceCPPExtract(Model, Iserial);                   
                    break;
                  case 12:
                  case 14:

                  case 0x62:
                  case 0x63:
                  case 0x64:
                  case 0x65:
                  case 0x66:
                  case 0x67:                    
                  case 0x72:
                  case 0x78:
                  case 0x84:
                  case 0x91:
                  case 0x94:
                  case 0x99:
                  case 0x9A:
                  case 0xA6:
                  case 0xAB:
                  case 0xAC:
                  case 0xB3:
                  case 0xB4:
                  case 0xC0:
                  case 0xC5:
                  case 0xC6:
                  case 0xCD:
                  case 0xE2:
                  case 0xE3:
                  case 0xFC:
                  case 0x104:
                  case 0x108:
                  case 0x10A:
                  case 0x10F:
                  case 0x110:
                  case 0x113:
                  case 0x117:
                  case 0x118:
                  case 0x121:
                  case 0x122:
                  case 0x127:
                  case 0x129:
                  case 0x12B:
                  case 0x134:
                  case 0x137:
                  case 0x139:
                  case 0x13D:
                    ret = new PulsarWork.PulsarM();
                    break;
                  case 0x23:
                  case 0xAD:
                    ret = new Gamma.Gamma(); 
                    break;
                  case 0x70:
                    ret = new PulsarWork.Pulsar256_M();
                    break;
                  case 0x79:
                    ret = new VisTWork.VisT();
                    break;
                  case 9:
                    ret = new Set561Work.Set561();
                    break;
                  case 0x11:
                    ret = new SE3.SE3();
                    break;
                  case 0x12:
                    // Returns before the ChirpStack check, so this code is never wrapped and the
                    // caller gets null even on a LoRaWAN connector.
                    return null;
                  case 0xE4:
                    ret = new ModemPulsar4K();                    
                    break;
                  case 0xC4:
                    ret = new PulsarWork.PulsarRadioUSB();
                    break;
                  case 0xBB:
                    ret = new PulsarWork.Pulsar_2_8_NS();
                    break;
                  case 0x135:
                    ret = new PulsarWork.NarrowbandReceiver();
                    break;
                  case 0x138:
                    ret = new PulsarWork.NarrowbandTransmitter(Model);
                    break;
                  case 0x83:
                    ret = new Multical.Multical601();
                    break;
                  case 0x96:
                    ret = new Multical66.Multical66();
                    break;
                  case 0x9C:
                    ret = new DemoDevice();
                    break;
                  case 0xA3:
                  case 0xB9:
                    // Both codes build the same native driver with the group's first code, so
                    // Init(0xB9) yields DeviceCPPExtract(0xA3, Iserial). The 0x88 and 0xB8 groups
                    // below follow the same pattern.
                    ret = new nDeviceCPPExtract.DeviceCPPExtract(0xA3, Iserial);
                    break;
                  case 0x88:
                  case 0xE6:
                    ret = new nDeviceCPPExtract.DeviceCPPExtract(0x88, Iserial);
                    break;
                  case 0xB8:
                  case 0xBC:
                  case 0xBD:
                    ret = new nDeviceCPPExtract.DeviceCPPExtract(0xB8, Iserial);
                    break;
                  case 0x1C9:
                    ret = new DeviceWork.Drivers.BacNet.BacNetDevice();
                    break;
              }
            // The wrapper's ComPort setter passes through to the inner driver. This assignment
            // therefore gives the inner device the ChirpStack connector, and the wrapper's
            // ChirpConnect cast reads it back.
            if (Iserial is SerialChirpStack)
            {
                DeviceBase dev = new LoraWanWrapper(ret);
                dev.ComPort = Iserial;
                return dev;
            }
            else
                return ret;
        }
    }


    /// <summary>
    /// Forwards everything to the wrapped driver. Only current reads are changed: a name of the
    /// form "serial" + EUI_separator + "EUI" is split, and the EUI is handed to the connector
    /// first. Members not overridden here keep DeviceBase behaviour.
    /// </summary>
    public class LoraWanWrapper:DeviceBase
    {
        
        /// <summary>
        /// Разделитель в имени сериального номера для передачи EUI
        /// </summary>
        public static string EUI_separator = ".";

        /// <summary>
        /// Throws InvalidCastException if ComPort is not a SerialChirpStack; wrappers built by Init
        /// have one.
        /// </summary>
        SerialChirpStack ChirpConnect
        {
            get
            {
                return (SerialChirpStack)ComPort;
            }
        }
        DeviceBase _dev;
        public LoraWanWrapper(DeviceBase dev)
        {
            _dev = dev;
        }
        /// <summary>
        /// Splits at the first separator: "1234.AB.CD" sets Current_EUI to "AB.CD" and the inner
        /// driver gets "1234". Without a separator the device is not queried; the result is quality
        /// 04 stamped with the current time.
        /// </summary>
        public override ParametrValue GetCurrPar(string NameP1, string NameP2, string NameP3, string NameP4, string NameP5)
        {
            int euisep = NameP1.IndexOf(EUI_separator);
            if (euisep < 0)
            {
                return new ParametrValue { Time = DateTime.Now,  Qualit = 04 };
            }
            // The EUI is stored on the connector before forwarding, so it is already in place when
            // the inner driver uses the connector.
            ChirpConnect.Current_EUI = NameP1.Substring(euisep + 1);
            NameP1 = NameP1.Substring(0, euisep);
            return _dev.GetCurrPar(NameP1, NameP2, NameP3, NameP4, NameP5);
            
        }
        /// <summary>
        /// PVs must hold at least one entry. The separator position and the EUI come from the first
        /// entry only. NameP1 is cut in place, so after the call the caller's entries no longer
        /// carry the EUI suffix.
        /// </summary>
        public override void GetCurrPars(ParamVal[] PVs)
        {
            int euisep = PVs[0].NameP1.IndexOf(EUI_separator);
            if (euisep < 0)
            {
                ParametrValue pv = new ParametrValue { Time = DateTime.Now, Qualit = 04 };
                foreach (ParamVal PV in PVs) {
                    // Every entry is given the same ParametrValue instance, not a copy each.
                    PV.val = pv;
                }
            }
            else
            {
                ChirpConnect.Current_EUI = PVs[0].NameP1.Substring(euisep + 1);
                foreach (ParamVal PV in PVs)
                {
                    // Each name is cut at the index found in the first name, so all names in one
                    // call are expected to have the same serial length.
                    PV.NameP1 = PV.NameP1.Substring(0, euisep);
                }
                _dev.GetCurrPars(PVs);
            }
        }

        // общее
        public override int FindE(string sbIn, string sbOut)
        {
            return _dev.FindE(sbIn,sbOut);
        }
        /// <summary>
        /// ComPort and Model pass straight through, so ThreadRead's dev.Model = model reaches the
        /// wrapped driver.
        /// </summary>
        public override IConnectorSerial ComPort { get { return _dev.ComPort; } set { _dev.ComPort = value; } }
        public override string GetInfo(DeviceInfo di)
        {
            return _dev.GetInfo(di);
        }
        public override int Model { get { return _dev.Model; } set { _dev.Model = value; } }
        public override ParametrsValuesRecieved ParsePacket(ref byte[] bs)
        {
            return _dev.ParsePacket(ref bs);
        }
        public override string ToString()
        {
            return _dev.ToString();
        }
    }
}
