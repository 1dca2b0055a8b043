/*
 * Hit-tests against an image mask loaded by name: the world point is mapped into image pixels
 * through the inverse of the model's world transform, and it hits where the pixel's red channel is
 * at least Edge.
 */
using Evtero.Content;
using Evtero.Images;
using Evtero.Models;
using System.Threading.Tasks;

namespace Evtero.Scene.HitTester
{
    public class ImageHitTester : AbstractHitTester
    {
        private readonly IContentManager _contentManager;
        private Image _image;
        public string ImageName;
        public TransformModel TransformModel;
        public byte Edge;

        public ImageHitTester(IContentManager contentManager)
        {
            _contentManager = contentManager;
            // The default of 255 means only pixels with full red count as hits.
            Edge = 255;
        }

        public override bool HitTest(Vector2D localLocation, Vector2D worldLocation)
        {
            // Without a transform model or a loaded image every point counts as a hit; a transform
            // that cannot be inverted counts as a miss.
            if (!(TransformModel is null))
            {
                if (_image is null)
                    return true;
                if (TransformOrigin2D.TryInvertTransformVector(ref TransformModel.WorldTransform, ref worldLocation, out var result))
                    return _image.GetPixel((int)result.X, (int)result.Y).R >= Edge;
                return false;
            }
            return true;
        }

        public override void Initialize()
        {
            _image = _contentManager.Load<Image>(ImageName);
        }

        public override async Task InitializeAsync()
        {
            _image = await _contentManager.LoadAsync<Image>(ImageName);
        }
    }
}
