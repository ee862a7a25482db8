using System;
using DeviceWork.CustomTransmitter;

namespace DeviceWork
{
    /// <summary>
    /// Identification data of a device, as carried in the ID field of a packet.
    /// </summary>
    public interface IDeviceIdentify
    {
        /// <returns>Item1 is the device model, Item2 the firmware version index.</returns>
        Tuple<int, int> GetModelRoadmap();

        /// <returns>The driver's marker layout, <c>null</c> if there is no driver.</returns>
        MarkerPrototype GetMarkerPrototype();
    }

    /// <summary>
    /// Decodes the data field of one packet of a device.
    /// </summary>
    public interface IDeviceMarker
    {
        /// <summary>
        /// When the data was taken.
        /// </summary>
        DateTime Time { get; }

        /// <returns>The value of the field at the given prototype index.</returns>
        object GetField(int index);
    }

    /// <summary>
    /// A value read from a device at a time.
    /// </summary>
    public class ParametrValue
    {
        public DateTime Time { get; set; }

        public object Value { get; set; }

        public override string ToString()
        {
            return Convert.ToString(Value);
        }
    }
}
