using System.Collections.Generic;
using System.Linq;

namespace DeviceWork.CustomTransmitter
{
    /// <summary>
    /// A field of a marker packet: current data (archive 0) or a value of an archive (1 hourly,
    /// 2 daily, 3 monthly).
    /// </summary>
    public sealed class DataFieldPrototype
    {
        public DataFieldPrototype(string name, int archive = 0)
        {
            Name = name;
            Archive = archive;
        }

        public string Name { get; private set; }

        public int Archive { get; private set; }
    }

    /// <summary>
    /// Layout of a device's marker packet: its fields in packet order.
    /// </summary>
    public sealed class MarkerPrototype
    {
        private readonly List<DataFieldPrototype> fields;

        public MarkerPrototype(IEnumerable<DataFieldPrototype> fields)
        {
            this.fields = fields.ToList();
            ArchiveFields = this.fields.Where(f => f.Archive > 0).GroupBy(f => f.Archive).ToDictionary(
                a => a.Key,
                a => (IDictionary<string, IList<DataFieldPrototype>>)a.GroupBy(f => f.Name).ToDictionary(
                    n => n.Key, n => (IList<DataFieldPrototype>)n.ToList()));
        }

        /// <summary>
        /// Archive type to the archive's fields grouped by name.
        /// </summary>
        public IDictionary<int, IDictionary<string, IList<DataFieldPrototype>>> ArchiveFields { get; private set; }

        /// <returns>The field's index in the packet, -1 if it is not a field of this layout.</returns>
        public int IndexOf(DataFieldPrototype field)
        {
            return fields.IndexOf(field);
        }
    }

    public static class DeviceMarkerExtension
    {
        public static ParametrValue ReadData(this IDeviceMarker marker, int index)
        {
            return new ParametrValue { Time = marker.Time, Value = marker.GetField(index) };
        }

        /// <summary>
        /// The field's value in each of the packets.
        /// </summary>
        public static IEnumerable<ParametrValue> ReadData(IEnumerable<IDeviceMarker> markers, int index)
        {
            return markers.Select(m => m.ReadData(index));
        }
    }
}
