// Stand-in for the outside EXIF library Goheer.EXIF, which no package registry serves. It holds only
// what ImageInfo calls: the constructor and the indexer, for the tags ImageInfo asks by name, read
// from the Bitmap's PropertyItems.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

namespace Goheer.EXIF
{
    public class EXIFextractor
    {
        private static readonly Dictionary<int, string> tagNames = new Dictionary<int, string>() {
            { 0x010F, "Equip Make" },
            { 0x0110, "Equip Model" },
            { 0x0132, "Date Time" },
            { 0x829D, "F-Number" },
            { 0x8827, "ISO Speed" }
        };

        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly string separator;

        public EXIFextractor(ref Bitmap bitmap, string separator)
        {
            this.separator = separator;
            foreach (PropertyItem item in bitmap.PropertyItems)
            {
                string name;
                if (tagNames.TryGetValue(item.Id, out name))
                    properties[name] = GetValue(item);
            }
        }

        /// <summary>
        /// The value of the named tag, or null when the image does not carry it.
        /// </summary>
        public object this[string name]
        {
            get
            {
                object value;
                return properties.TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// Text as it stands, a short or a long as its number, a rational as its decimal value;
        /// several values are joined with the separator.
        /// </summary>
        private object GetValue(PropertyItem item)
        {
            if (item.Type == 2)
                return Encoding.ASCII.GetString(item.Value);

            int size = item.Type == 3 ? 2 : item.Type == 4 ? 4 : item.Type == 5 ? 8 : 1;
            List<string> values = new List<string>();
            for (int i = 0; i + size <= item.Value.Length; i += size)
            {
                if (item.Type == 3)
                    values.Add(BitConverter.ToUInt16(item.Value, i).ToString());
                else if (item.Type == 4)
                    values.Add(BitConverter.ToUInt32(item.Value, i).ToString());
                else if (item.Type == 5)
                    values.Add((BitConverter.ToUInt32(item.Value, i) / (double)BitConverter.ToUInt32(item.Value, i + 4)).ToString());
                else
                    values.Add(item.Value[i].ToString());
            }
            return string.Join(separator, values.ToArray());
        }
    }
}
