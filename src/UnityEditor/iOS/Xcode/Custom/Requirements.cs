/*
 * Holds the string keys and values used for device requirements in Xcode asset catalogs, plus two
 * plain data holders for image insets and resizing settings. Each requirement class pairs a Key,
 * the name of the requirement, with its allowed values.
 */
namespace UnityEditor.iOS.Xcode.Custom
{
    /// <summary>
    /// Unlike the other requirement classes, Any here is a real value, "universal", not an empty
    /// string.
    /// </summary>
    internal class DeviceTypeRequirement
    {
        public static readonly string Key = "idiom";

        public static readonly string Any = "universal";
        public static readonly string iPhone = "iphone";
        public static readonly string iPad = "ipad";
        public static readonly string Mac = "mac";
        public static readonly string iWatch = "watch";
    }

    /// <summary>
    /// Memory, graphics, size-class and scale classes all define Any as string.Empty.
    /// </summary>
    internal class MemoryRequirement
    {
        public static readonly string Key = "memory";

        public static readonly string Any = string.Empty;
        public static readonly string Mem1GB = "1GB";
        public static readonly string Mem2GB = "2GB";
    }

    internal class GraphicsRequirement
    {
        public static readonly string Key = "graphics-feature-set";

        public static readonly string Any = string.Empty;
        public static readonly string Metal1v2 = "metal1v2";
        public static readonly string Metal2v2 = "metal2v2";
    }

    /// <summary>
    /// Size class has two keys, height and width, that share the single set of values Compact and
    /// Regular.
    /// </summary>
    internal class SizeClassRequirement
    {
        public static readonly string HeightKey = "height-class";
        public static readonly string WidthKey = "width-class";

        public static readonly string Any = string.Empty;
        public static readonly string Compact = "compact";
        public static readonly string Regular = "regular";
    }

    internal class ScaleRequirement
    {
        public static readonly string Key = "scale";

        public static readonly string Any = string.Empty;
        /// <summary>
        /// The scale values are the usual 1x, 2x and 3x display scale names.
        /// </summary>
        public static readonly string X1 = "1x";
        public static readonly string X2 = "2x";
        public static readonly string X3 = "3x";
    }

    /// <summary>
    /// Four integer insets, all zero by default.
    /// </summary>
    internal class ImageAlignment
    {
        public int left = 0;
        public int right = 0;
        public int top = 0;
        public int bottom = 0;
    }

    /// <summary>
    /// Describes slicing direction, the four cap insets, and how the center area is filled. The
    /// defaults slice in both directions, set all insets to zero and stretch the center, with a
    /// center size of zero.
    /// </summary>
    internal class ImageResizing
    {
        public enum SlicingType
        {
            Horizontal,
            Vertical,
            HorizontalAndVertical
        };

        public enum ResizeMode
        {
            Stretch,
            Tile
        };

        public SlicingType type = SlicingType.HorizontalAndVertical;
        public int left = 0;
        public int right = 0;
        public int top = 0;
        public int bottom = 0;
        public ResizeMode centerResizeMode = ResizeMode.Stretch;
        public int centerWidth = 0;
        public int centerHeight = 0;
    }
}
