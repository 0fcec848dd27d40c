using System.Drawing;
using System.Linq;

namespace GarroTra.Utilities
{
    /// <summary>Reads an image's EXIF orientation (tag 0x0112) as the turn that shows it upright.</summary>
    public class PropertyItemExtractor
    {
        private const int OrientationId = 0x0112;
        private readonly Image _image;

        public PropertyItemExtractor(Image image)
        {
            _image = image;
        }

        public RotateFlipType GetRotateFlipType()
        {
            var item = _image.PropertyItems.FirstOrDefault(p => p.Id == OrientationId);
            switch (item?.Value?.FirstOrDefault())
            {
                case 2: return RotateFlipType.RotateNoneFlipX;
                case 3: return RotateFlipType.Rotate180FlipNone;
                case 4: return RotateFlipType.Rotate180FlipX;
                case 5: return RotateFlipType.Rotate90FlipX;
                case 6: return RotateFlipType.Rotate90FlipNone;
                case 7: return RotateFlipType.Rotate270FlipX;
                case 8: return RotateFlipType.Rotate270FlipNone;
                default: return RotateFlipType.RotateNoneFlipNone;
            }
        }
    }
}
