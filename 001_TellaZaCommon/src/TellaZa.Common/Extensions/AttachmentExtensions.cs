/*
 * Builds image source strings. Products and categories place their attachment id into a fixed
 * image-cache address pattern, with a different prefix for each, and every workpack shares one
 * local image path.
 */
using TellaZa.Common.Dto;
using TellaZa.Common.Bto;


namespace TellaZa.Common.Extensions;

public static class AttachmentExtensions
{
    /// <summary>
    /// A null AttachmentId leaves an empty segment in the address rather than throwing.
    /// </summary>
    public static string GetSrc(this Product product) => $"https://www.shop.example/imagecache/ii_1_{product.AttachmentId}_5.png";
    public static string GetSrc(this ProductBto product) => $"https://www.shop.example/imagecache/ii_1_{product.AttachmentId}_5.png";
    public static string GetSrc(this Category category) => $"https://www.shop.example/imagecache/ci_1_{category.AttachmentId}_5.png";

    public static string GetSrc(this Workpack workpack) => "/img/workpack.webp";
}
