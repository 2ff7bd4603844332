using System.Net;
using Android.Graphics;
using Android.Widget;

namespace Music.D
{
    public static class ImageHelper
    {
        const int AvatarSize = 256;

        /// <summary>
        /// Downloads the image and scales it to the avatar size; null when it cannot be read.
        /// </summary>
        public static async Task<Bitmap> CreateAvartarBitmap(string uri)
        {
            try
            {
                using (var response = await WebRequest.Create(uri).GetResponseAsync().ConfigureAwait(false))
                using (var stream = new MemoryStream())
                {
                    await response.GetResponseStream().CopyToAsync(stream).ConfigureAwait(false);
                    var bytes = stream.ToArray();
                    var bitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                    return bitmap == null ? null : Bitmap.CreateScaledBitmap(bitmap, AvatarSize, AvatarSize, true);
                }
            }
            catch (Exception e)
            {
                Logger.LogDebug(nameof(ImageHelper), e.Message);
                return null;
            }
        }

        /// <summary>
        /// The placeholder, then the cover once loaded if the owner is still added.
        /// </summary>
        public static async void LoadAvartarPlaylist(ImageView view, string coverArtUri, int placeholderResId, Android.Support.V4.App.Fragment owner)
        {
            view.SetImageResource(placeholderResId);
            if (string.IsNullOrEmpty(coverArtUri)) return;

            var bitmap = await CreateAvartarBitmap(coverArtUri);
            if (bitmap != null && owner.IsAdded)
            {
                view.SetImageBitmap(bitmap);
            }
        }
    }
}
