/*
 * Import format choices for sprite assets; None is the zero default.
 */
namespace TMPro.SpriteAssetUtilities
{
    public enum SpriteAssetImportFormats { None, TexturePacker } 
}
