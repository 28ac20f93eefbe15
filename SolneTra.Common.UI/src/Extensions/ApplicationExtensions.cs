/*
 * Extension helpers that turn a System.Drawing image into a WPF BitmapImage, read an enum value's
 * Description attribute, and list an enum type's values with their descriptions. ToList uses
 * GetDescription for each value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media.Imaging;
using SolneTra.Domain.Helpers;

namespace SolneTra.Common.UI.Extensions
{
    public static class ApplicationExtensions
    {
        public static BitmapImage ToBitmapImage(this Image bitmap)
        {
            var image = new BitmapImage();
            using (var outStream = new System.IO.MemoryStream())
            {
                // The image is encoded as BMP into memory and then rewound, because BitmapImage
                // reads from the stream's current position.
                bitmap.Save(outStream, System.Drawing.Imaging.ImageFormat.Bmp);
                outStream.Position = 0;

                image.BeginInit();
                image.StreamSource = outStream;
                // OnLoad makes EndInit read the whole stream, so the image stays usable after the
                // using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
            }

            return image;
        }

        public static string GetDescription( this System.Enum value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            var description = value.ToString();
            var attribute = (DescriptionAttribute[])value.GetType().GetField(description).GetCustomAttributes(typeof(DescriptionAttribute), false);
            // A value with no Description attribute keeps its enum name; for example, a member Foo
            // without the attribute yields "Foo".
            if (attribute != null && attribute.Length > 0)
            {
                description = attribute[0].Description;
            }
            return description;
        }

        public static List<EnumWrapper> ToList(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            var list = new List<EnumWrapper>();
            // Values come in the order Enum.GetValues returns them, which is sorted by underlying
            // value; a non-enum type throws there.
            foreach (System.Enum value in System.Enum.GetValues(type))
            {
                list.Add(new EnumWrapper() { Enum = value, Description = GetDescription(value) });
            }
            return list;
        }
    }
}
