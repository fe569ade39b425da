/*
 * Shared enums and value-only structs for text layout: alignment, masking, texture mapping, tag
 * parsing, pages and sprites; none contain methods.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0618

namespace TMPro
{
	#region ENUM Definitions
	/// <summary>
	/// Render is 0xFF, with all eight low bits set; DontRender is zero.
	/// </summary>
	public enum TextRenderFlags { DontRender = 0x0, Render = 0xFF };

	public enum VertexSortingOrder { Normal = 0, Reverse = 1 };

	public enum MaskingTypes { MaskOff = 0, MaskHard = 1, MaskSoft = 2 };

	public enum MaskingOffsetMode { Percentage = 0, Pixel = 1 };

    /// <summary>
    /// Each value is one bit from 1 to 32, so options can be combined bitwise.
    /// </summary>
    public enum _HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }

    /// <summary>
    /// Starting at 256 keeps these bits clear of the horizontal ones, so both can share one int;
    /// Center|Middle gives 514.
    /// </summary>
    public enum _VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }

    public enum TextureMappingOptions { Character = 0, Line = 1, Paragraph = 2, MatchAspect = 3 };

    public enum TMP_TextElementType { Character, Sprite };

    public enum Compute_DistanceTransform_EventTypes { Processing, Completed };
    #endregion

    [Serializable]
    public struct TMP_FontWeights
    {
        public TMP_FontAsset regularTypeface;
        public TMP_FontAsset italicTypeface;
    }

    #region Tag Definitions

    public enum TagUnits { Pixels = 0, FontUnits = 1, Percentage = 2 }

    /// <summary>
    /// Non-zero values are distinct bits.
    /// </summary>
    public enum TagType { None = 0, NumericalValue = 1, StringValue = 2, ColorValue = 4 }

    public struct XML_TagAttribute
    {
        public int nameHashCode;
        public TagType valueType;
        /// <summary>
        /// The value is kept as a start index and length, not as a string.
        /// </summary>
        public int valueStartIndex;
        public int valueLength;
        public int valueHashCode;
    }
    #endregion

    public enum CaretPosition { None, Left, Right}

    public struct TagAttribute
    {
        public int startIndex;
        public int length;
        public int hashCode;
    }

    public struct TMP_PageInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float ascender;
        public float baseLine;
        public float descender;
    }

    public struct TMP_SpriteInfo
    {
        public int spriteIndex;
        public int characterIndex;
        public int vertexIndex;
    }
}
